namespace ValvoZa.DW.Utils {
    /// <summary>
    /// Raised with the new power state.
    /// </summary>
    delegate void SystemPowerModeEventHandler(SystemPowerModeEventArg e);

    /// <summary>
    /// state of system power mode
    /// </summary>
    public enum SystemPowerMode {
        /// <summary>
        /// suspend the system
        /// </summary>
        Suspend = 0,
        /// <summary>
        /// resumed the system
        /// </summary>
        Resumed = 1,
    }
}
