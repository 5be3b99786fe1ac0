/*
 * Gives a property type a settable owning DataHierarchy; the constraint requires the type to
 * implement this interface itself and to have a parameterless constructor.
 */
namespace PowdImpedMeasApp
{
    public interface IDataHierarchyProperty<PROPERTY>
        where PROPERTY : DataCommon<PROPERTY>, IDataHierarchyProperty<PROPERTY>, new()
    {
        DataHierarchy<PROPERTY> Owner { get; set; }
    }
}
