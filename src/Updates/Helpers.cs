/*
 * Holds data for the update flow. UpdateResult records the times, exit status and version of one
 * update run, and CheckResult describes one available update. Both constructors give every
 * property a default, so none starts null.
 */
using System;

namespace ValvoZa.DW.Updates
{
    public class UpdateResult
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public UpdateTerminationStatus ExitStatus { get; set; }
        public Version Version { get; set; }

        public UpdateResult()
        {
            ExitStatus = UpdateTerminationStatus.None;
            // A Version built with no arguments is 0.0, and the DateTime values start at
            // DateTime.MinValue.
            Version = new Version();
            StartTime = new DateTime();
            EndTime = new DateTime();
        }
    }

    public class CheckResult
    {
        public String Id { get; set; }
        public String Url { get; set; }
        public String Tag { get; set; }
        public Int64 SizeInBytes { get; set; }
        public String LocalPath { get; set; }
        public DateTime Timestamp { get; set; }
        public Version AvailableVersion { get; set; }

        public CheckResult()
        {
            Id = "";
            Url = "";
            Tag = "";
            LocalPath = "";
            // A size of -1 marks a size that was never set, as distinct from a real size of zero.
            // Likewise, Timestamp at MinValue marks a check that never filled it in.
            SizeInBytes = -1;
            Timestamp = DateTime.MinValue;
            AvailableVersion = new Version();
        }
    }
}
