/*
 * Holds the options for a USB port search: a search mode, serial settings starting as a new
 * instance, and a target device defaulting to ALL.
 */
namespace PowdImpedMeasApp
{
    internal class CComUSBSearchIFInfo
    {
        public E_USBIF_SEARCH_MODE SearchMode { get; set; }
        public CSerialSettings SerialSettings { get; set; } = new CSerialSettings();
        public E_USBIF_TARGET_DEVICE TargetDevice { get; set; } = E_USBIF_TARGET_DEVICE.ALL;

        public CComUSBSearchIFInfo()
        {

        }
    }

}
