/*
 * License records handed to WTLicense as ILicenseGeneric, each adding a ProductCode through
 * ILicenseCodeMeter. The CNC archive and logistic variants are built by copying an existing
 * generic license, then carry IsModule or Sites; WTLicense reads IsModule by casting the CNC
 * archive license to ILicenseCNCArchive.
 */
using System.Collections.Generic;
using System.Linq;
using GalviDex.Protection;

namespace GalviDex.Protection.detail.CodeMeter
{
    class CodeMeterLicenseGeneric : ILicenseCodeMeter, ILicenseGeneric
    {
        public int ProductCode { get; set; }

        public WTLicense.Mode Mode { get; set; }

        public string DisplayString { get; set; }

        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public Dictionary<string, object> AdditionalInformation { get; set; }
    }

    class CodeMeterLicenseCNCArchive : ILicenseCodeMeter, ILicenseCNCArchive, ILicenseGeneric
    {
        /// <summary>
        /// ProductCode and IsModule are not copied and keep their defaults (0, false) until set.
        /// The source's AdditionalInformation must be non-null, or ToDictionary throws
        /// ArgumentNullException.
        /// </summary>
        public CodeMeterLicenseCNCArchive(ILicenseGeneric license)
        {
            this.Mode = license.Mode;
            this.DisplayString = license.DisplayString;
            // ToDictionary builds a new dictionary, so adding or removing keys here leaves the
            // source's dictionary unchanged, though the values themselves are shared.
            this.AdditionalInformation = license.AdditionalInformation.ToDictionary(e => e.Key, e => e.Value);
        }

        public int ProductCode { get; set; }

        public WTLicense.Mode Mode { get; set; }

        public string DisplayString { get; set; }

        public Dictionary<string, object> AdditionalInformation { get; set; }

        public bool IsModule { get; set; }
    }

    class CodeMeterLicenseLogistic : ILicenseCodeMeter, ILicenseLogistic, ILicenseGeneric
    {
        /// <summary>
        /// Like the CNC archive copy: ProductCode and Sites start at 0, and a null
        /// AdditionalInformation on the source throws.
        /// </summary>
        public CodeMeterLicenseLogistic(ILicenseGeneric license)
        {
            this.Mode = license.Mode;
            this.DisplayString = license.DisplayString;
            this.AdditionalInformation = license.AdditionalInformation.ToDictionary(e => e.Key, e => e.Value);
        }

        public int ProductCode { get; set; }

        public WTLicense.Mode Mode { get; set; }

        public string DisplayString { get; set; }

        public Dictionary<string, object> AdditionalInformation { get; set; }

        public int Sites { get; set; }
    }
}

namespace GalviDex.Protection.detail.CodeMeter
{
    interface ILicenseCodeMeter
    {
        int ProductCode { get; }
    }
}
