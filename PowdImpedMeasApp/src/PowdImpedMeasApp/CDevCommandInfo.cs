/*
 * Holds one settable callback that receives an IDataDevOutput value.
 */
using System;

namespace PowdImpedMeasApp
{
    class CDevCommandInfo
    {
        public Action<IDataDevOutput> PostProc { get; set; }
    }
}
