/*
 * Bit flags: Internal is 1, External is 2, and Both combines them into 3.
 */
using System;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace ValvoZa.DW.Utils.TaskScheduler {
	[Flags]
    public enum TaskType : int
    {
        None     = 0x0,
        Internal = 0x1,
        External = 0x2,
        Both     = Internal | External,
    }
}
