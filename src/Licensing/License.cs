/*
 * Keeps one licence object for the process and fills it from the licence server's answer.
 * GetInstance builds it with status Invalid and an empty value. If the settings hold a
 * registration key, it starts checking that key on a background thread, so early callers see
 * Invalid until the answer comes back. Validate sends the key as a form POST and reads a JSON
 * ValidationResponse, which sets the status, type and expiry. Only a Valid answer records the key,
 * in Value and in the settings.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using ValvoZa.DW.Helper;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils;

namespace ValvoZa.DW.Licensing
{
    /// <summary>
    /// The licence of this installation. Only the maker's licence server can make it valid: a
    /// stored key is validated with it again at every start, and until then the status is Invalid.
    /// </summary>
    public class License : ILicense
    {
        private const string ValidationUrl = Links.BaseLogUrl + "/leads/driversproduct/license_validate.jsp";

        #region Singleton

        private static License _this;

        private License()
        {
            Value = "";
            Status = LicenseStatus.Invalid;
            Type = LicenseType.Unknown;
        }

        public static License GetInstance()
        {
            if (_this == null)
            {
                // _this is set before validation starts, so every caller gets the same object
                // while the answer is still pending.
                _this = new License();

                string storedKey = GeneralSettings.GetInstance().RegistrationKey.Value;
                if (!string.IsNullOrEmpty(storedKey))
                    _this.Validate(storedKey, true, null);
            }

            return _this;
        }

        #endregion

        public string Value { get; private set; }
        public LicenseStatus Status { get; private set; }
        public DateTime ExpirationDate { get; private set; }
        public LicenseType Type { get; private set; }

        public event Action<bool> ValidateComplete;

        public void Validate(string license, bool async = true, Action<bool> OnValidateComplete = null)
        {
            // The worker is a background thread, so it does not keep the process alive, and both
            // completion callbacks then run on it rather than on the caller's thread.
            if (async)
                new Thread(() => ValidateWithServer(license, OnValidateComplete)) { IsBackground = true }.Start();
            else
                ValidateWithServer(license, OnValidateComplete);
        }

        /// <summary>
        /// Any failure, the server's refusal or no answer at all, leaves the licence Invalid.
        /// </summary>
        private void ValidateWithServer(string license, Action<bool> onValidateComplete)
        {
            ValidationResponse response;
            try
            {
                var restClient = new RestClient(ValidationUrl)
                {
                    Method = HttpVerb.POST,
                    ContentType = "application/x-www-form-urlencoded",
                    PostData = "key=" + Uri.EscapeDataString(license) + Logger.UUIDAndClickIdWithParamName
                };
                response = JsonConvert.DeserializeObject<ValidationResponse>(restClient.MakeRequest());
            }
            catch (Exception ex)
            {
                Logger.Report("License.Validate", ex.Message, false);
                response = new ValidationResponse();
            }

            LicenseType type;
            // Valid is checked first: a key that is valid but expired becomes Expired, and only a
            // valid, unexpired key gives Valid.
            Status = !response.Valid ? LicenseStatus.Invalid : response.Expired ? LicenseStatus.Expired : LicenseStatus.Valid;
            // The type name is matched to LicenseType ignoring case; a missing or unknown name
            // gives Unknown.
            Type = Enum.TryParse(response.Type, true, out type) ? type : LicenseType.Unknown;
            ExpirationDate = response.ExpireDate;

            bool isValid = Status == LicenseStatus.Valid;
            if (isValid)
            {
                Value = license;
                GeneralSettings.GetInstance().RegistrationKey.Value = license;
            }

            // The shared ValidateComplete event fires before the per-call callback, and both get
            // true only for Valid.
            if (ValidateComplete != null)
                ValidateComplete(isValid);

            if (onValidateComplete != null)
                onValidateComplete(isValid);
        }
    }
}
