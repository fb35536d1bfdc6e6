/*
 * Declares a license's key, status, expiry and type, plus a Validate call that takes an async flag
 * and an optional callback shaped like the ValidateComplete event, Action<bool>.
 * ValidationResponse keeps the type as a string, not a LicenseType.
 */
using System;
using static System.Environment;

namespace ValvoZa.DW.Licensing {
    public interface ILicense {
        string Value { get; }
        LicenseStatus Status { get; }
        DateTime ExpirationDate { get; }
        /// <summary>
        /// The license type.
        /// </summary>
        LicenseType Type { get; }

        event Action<bool> ValidateComplete;

        void Validate(string license, bool async = true, Action<bool> OnValidateComplete = null);
    }

    public enum LicenseStatus {
        Valid,
        Expired,
        Invalid,
    }

    public enum LicenseType {
        Basic,
        Pro,
        Unknown,
    }

    public struct ValidationResponse {
        public bool Valid;
        public bool Expired;
        public string Type;
        public DateTime ExpireDate;
    }
}
