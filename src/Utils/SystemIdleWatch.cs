namespace ValvoZa.DW.Utils {
    /// <summary>
    /// system idle event handler
    /// </summary>
    /// <param name="e">system idle event args</param>
    delegate void SystemIdleEventHandler(SystemIdleEventArg e);

    /// <summary>
    /// system idle state
    /// </summary>
    public enum SystemIdleMode {
        /// <summary>
        /// the system idle condition start
        /// </summary>
        Start = 0,
        /// <summary>
        /// the system idle condition end
        /// </summary>
        End = 1,
    }
}
