/*
 * Loads an Options object and saves one back.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public interface IOptionsService
    {
        Options Retrieve();

        void Save(Options options);
    }
}
