namespace ValvoZa.DW.Scanner
{
    /// <summary>
    /// The pages get these as numbers; the order is that of SystemScan's category names.
    /// </summary>
    public enum DriverCategory
    {
        Biometric,
        Bluetooth,
        CdRom,
        Display,
        DiskDrives,
        Floppy,
        FireWire,
        HardDiskController,
        Hid,
        Imaging,
        Infrared,
        Keyboards,
        Modem,
        Multifunction,
        Mouse,
        MemoryTechnologyDriver,
        NetAdapter,
        Pcmcia,
        Ports,
        Printers,
        SdHostAdapter,
        SoundVideoGameControllers,
        SmartCardReader,
        SystemDevices,
        TapeDrive,
        UsbDevices,
        WinCEUsbDevices,
        WindowsPortableDevices,
        Monitors,
        Processors,
        PrintQueues,
        Unknown,
    }

    /// <summary>
    /// Declaration order matters: a category takes the first state, in this order, that one of its
    /// drivers has.
    /// </summary>
    public enum DriverScanState
    {
        Missing,
        OutOfDate,
        Updated,
        Installed,
        ScanTimedOut,
        FixTimedOut,
        Failed,
    }

    public enum DriverFixState
    {
        None,
        Success,
        Failed,
        Aborted,
    }

    public enum ScannerStatus
    {
        Pending,
        Scanning,
        Paused,
        ScanComplete,
        Aborted,
        DriverUpdateInProgress,
        FixComplete,
        FixAborted,
    }

    public enum DriverFeedbackType
    {
        InstallSucceeded,
        InstallFailed,
        ReportProblem,
    }
}
