using GalviDex.Protection;

namespace GalviDex.Base
{
    /// <summary>
    /// The licence modes of a program, as WTLicense knows them.
    /// </summary>
    public enum WTKeyLicense
    {
        Compact = WTLicense.Mode.Compact,
        Developer = WTLicense.Mode.Developer,
        Demo = WTLicense.Mode.Demo,
        Partner = WTLicense.Mode.Partner,
        Professional = WTLicense.Mode.Professional,
    }

    /// <summary>
    /// The licence check of the tool library programs.
    /// </summary>
    public class WTRegistryProtection
    {
        private static readonly WTRegistryProtection _instance = new WTRegistryProtection();

        public static WTRegistryProtection GetInstance() => _instance;

        /// <summary>
        /// Occupies the tool library licence and returns its mode.
        /// </summary>
        public WTKeyLicense GetLicense()
        {
            WTLicense.OccupyLicense(WTLicense.Product.ToolLibrary);
            return (WTKeyLicense)WTLicense.LicenseMode(WTLicense.Product.ToolLibrary);
        }
    }
}
