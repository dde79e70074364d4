/*
 * Declares what a licence reports: its WTLicense mode, display text and extra values, whether a
 * CNC archive licence is a module, a logistic licence's site count, and the data of a licence box.
 */
using System.Collections.Generic;

namespace GalviDex.Protection
{
    public interface ILicenseGeneric
    {
        WTLicense.Mode Mode { get; }
        string DisplayString { get; }
        Dictionary<string, object> AdditionalInformation { get; }
    }

    public interface ILicenseCNCArchive
    {
        bool IsModule { get; }
    }

    public interface ILicenseLogistic
    {
        int Sites { get; }
    }

    /// <summary>
    /// A licence box, keyed by its serial number in DisplayString.
    /// </summary>
    public class HardwareInformation
    {
        public string DisplayString { get; set; }
        public Dictionary<string, object> AdditionalInformation { get; set; }
    }
}
