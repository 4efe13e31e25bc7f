namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// The keys of the shell's settings in IPreferencesService.
    /// </summary>
    public static class PreferenceKeys
    {
        /// <summary>
        /// These strings are the stored keys. Changing one leaves settings saved under the old key
        /// unread.
        /// </summary>
        public const string ShellWindowState = "ShellWindowState";
        public const string RibbonQatState = "RibbonQatState";
        public const string WindowLayout = "WindowLayout";
    }
}
