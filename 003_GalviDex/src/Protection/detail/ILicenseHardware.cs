/*
 * Abstract hardware back end used by WTLicense, which tests, occupies and releases product
 * licenses through it and subscribes to OnHardwareChange to release and re-occupy its tracked
 * products.
 */
using System;
using GalviDex.Protection;

namespace GalviDex.Protection.detail
{
    internal abstract class ILicenseHardware
    {
        public delegate void DgHardwareChanged();
        public event DgHardwareChanged OnHardwareChange;

        public abstract Version HardwareVersion();

        public abstract System.Collections.Generic.Dictionary<string, HardwareInformation> HardwareInformation();

        public abstract bool ExistLicense(WTLicense.Product product);

        public abstract ILicenseGeneric OccupyLicense(WTLicense.Product product);

        public abstract bool ReleaseLicense(ILicenseGeneric license);

        /// <summary>
        /// Subclasses call this to signal a change; the null check skips the call when nothing is
        /// subscribed.
        /// </summary>
        protected virtual void EmitHardwareChanged()
        {
            if (OnHardwareChange != null)
                OnHardwareChange();
        }
    }
}
