/*
 * Gives a page a readable name through the get-only PageName property.
 */
namespace PowdImpedMeasApp
{
    interface IBasePage
    {
        string PageName { get; }
    }
}
