namespace ValvoZa.DW.Utils { 
    /// <summary>
    /// session change event handler
    /// </summary>
    /// <param name="e">session change event args</param>
    delegate void LockScreenEventHandler(SystemLockEventArg e);

    /// <summary>
    /// state of lock screen event
    /// </summary>
    public enum SystemLockState {
        /// <summary>
        /// locked the system
        /// </summary>
        Locked = 0,
        /// <summary>
        /// unlocked the system
        /// </summary>
        Unlocked = 1,
    }

}
