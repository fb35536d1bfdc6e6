using System;

namespace ValvoZa.DW.Updates
{
    /// <summary>
    /// The bool result can be used by the caller to decide whether the download goes on.
    /// </summary>
    public delegate bool DownloadProgressCallback(int progress);

    interface IUpdate
    {
        /// <summary>
        /// Each step runs in the background by default; pass false to run it in the caller's
        /// thread.
        /// </summary>
        void Check(bool async = true);
        void Download(bool async = true);
        void Install(bool async = true);
        void Cancel();
        Version CurrentVersion { get; }
        UpdateResult Result { get; }
        event Action<bool> DownloadEnded;
        /// <summary>
        /// Gives whether an update is available and the version that was found.
        /// </summary>
        event Action<bool, Version> CheckEnded;
    }

    public enum UpdateTerminationStatus
    {
        /// <summary>
        /// Numbering starts at 1, so a default value of zero is none of these members.
        /// </summary>
        Completed = 1,
        Canceled,
        Failed,
        None,
    }
}
