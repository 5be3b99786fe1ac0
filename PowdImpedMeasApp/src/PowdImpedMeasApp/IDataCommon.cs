/*
 * Contract to reset data and to load or save it as XML at a path.
 */
namespace PowdImpedMeasApp
{
    public interface IDataCommon
    {
        void Initialize();
        bool ReadXml(string path);
        bool WriteXml(string path);
    }
}
