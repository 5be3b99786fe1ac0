/*
 * Shared enums for the UNIT_N and UNIT_PA units, the idle or running state of the measurement
 * task, and the USB interface search targets and search mode.
 */
using System;

namespace PowdImpedMeasApp
{
    public enum E_UNIT_OF_WAIT
    {
        UNIT_N  = 0,
        UNIT_PA = 1,
    }

    public enum E_TASK_MEAS_STAT
    {
        IDLE = 0,
        RUN,
    }

    /// <summary>
    /// Flags lets targets be combined with bitwise OR, since each value is a separate bit; ALL is
    /// its own bit, 0x8, and not the union of the others.
    /// </summary>
    [Flags]
    enum E_USBIF_TARGET_DEVICE
    {
        BRILAVEL        = 0x1,
        WIN_STANDARD = 0x2,
        OTHER        = 0x4,
        ALL          = 0x8,
    }

    enum E_USBIF_SEARCH_MODE
    {
        ALL_PORT = 0x0,
        USB_ONLY = 0x1,
    }
}
