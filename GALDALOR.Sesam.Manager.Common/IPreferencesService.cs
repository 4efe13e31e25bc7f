/*
 * Stores typed preference values under string keys, with Save called separately.
 */
namespace GALDALOR.Sesam.Manager.Common
{
    public interface IPreferencesService
    {
        T Get<T>(string key, T defaultValue);
        void Save();

        void Set<T>(string key, T value);
    }
}
