/*
 * Choices for an additional document folder, each with a Description text; the last three members
 * copy the values and texts of the first three.
 */
using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public enum DocumentFolderOption
    {
        [Description("No additional document folder")]
        None,
        [Description("Use the root workspace folder as additional document folder")]
        SameAsWorkspace,
        [Description("Use the following additional folder")]
        AdditionalFolder,
        /// <summary>
        /// InWorkflowDirectory equals SameAsWorkspace (1), so ToString on that value may give
        /// either name.
        /// </summary>
        [Description("Use the root workspace folder as additional document folder")]
        InWorkflowDirectory = SameAsWorkspace,
        [Description("No additional document folder")]
        InResultsDirectory = None,
        [Description("Use the following additional folder")]
        Customize = AdditionalFolder
    }

}
