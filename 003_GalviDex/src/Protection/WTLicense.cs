using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using GalviDex.Protection.detail;
using GalviDex.Protection.detail.CodeMeter;

namespace GalviDex.Protection
{
    /// <summary>
    /// Singleton-Class managing all LanriNor product licenses
    /// </summary>
    public static class WTLicense
    {
        private static ILicenseHardware _hardware;
        private static System.Timers.Timer _timer;
        private static readonly double _timerInterval = 30000;
        private static readonly Dictionary<Product, ILicenseGeneric> _licenses = new Dictionary<Product, ILicenseGeneric>();
        private static Object _mutex = new Object();

        public static SynchronizationContext SynchronizationContext;

        /// <summary>
        /// The static constructor runs on first use of WTLicense, so SynchronizationContext
        /// captures the context of whichever thread touches the class first; if that thread has
        /// none, RaiseSyncEvent has nothing to send to. Any failure here leaves the class usable
        /// with no hardware.
        /// </summary>
        static WTLicense()
        {
            lock (_mutex)
            {
                try
                {
                    lock (_mutex)
                    {
                        if (GalviDex.Protection.detail.CodeMeter.Hardware.CheckForHardware())
                            _hardware = new GalviDex.Protection.detail.CodeMeter.Hardware();

                        // Without a detected dongle there is no hardware, no timer and no change
                        // handler, so every product stays Compact.
                        if (_hardware == null)
                            return;

                        SynchronizationContext = SynchronizationContext.Current;
                        // Removing before adding keeps the handler attached exactly once.
                        _hardware.OnHardwareChange -= HardwareChanged;
                        _hardware.OnHardwareChange += HardwareChanged;

                        if (_timer == null)
                        {
                            _timer = new System.Timers.Timer(_timerInterval);
                            _timer.Elapsed += OnCheckTimerElapsed;
                            _timer.AutoReset = true;
                            _timer.Enabled = true;
                        }
                    }
                    // Runs outside the inner lock but still inside the outer one; the monitor is
                    // reentrant, so the nested locks taken further down do not block.
                    OccupyProtectionLicense();
                }
                catch
                {
                    //empty
                }
            }
        }

        public static Dictionary<Product, ILicenseGeneric> Licenses { get { return _licenses; } }

        public static Version HardwareVersion { get { return _hardware?.HardwareVersion(); } }

        public static Dictionary<string, HardwareInformation> HardwareInformation { get { return _hardware?.HardwareInformation() ?? new Dictionary<string, HardwareInformation>(); } }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsProtectionLicenseValid
        {
            get { return LicenseMode(Product.Protection) != Mode.Compact; }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsToolLibraryLicenseValid
        {
            get { return LicenseMode(Product.ToolLibrary) != Mode.Compact; }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsCNCArchiveLicenseValid
        {
            get { return LicenseMode(Product.CNCArchive) != Mode.Compact; }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsCNCArchiveModuleLicenseValid
        {
            get
            {
                if (LicenseMode(Product.CNCArchive) != Mode.Compact)
                    return (License(Product.CNCArchive) as ILicenseCNCArchive)?.IsModule ?? false;
                return false;
            }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsLogisticsLicenseValid
        {
            get { return LicenseMode(Product.Logistic) != Mode.Compact; }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsProcessLicenseValid
        {
            get { return LicenseMode(Product.Process) != Mode.Compact; }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsRCToolLicenseValid
        {
            get { return LicenseMode(Product.RCTool) != Mode.Compact; }
        }

        /// <summary>
        /// DEPRECATED use method License 
        /// </summary>
        [Obsolete("Simplified check methods should be replaced by either method LicenseMode or method License", false)]
        public static bool IsPresettingLicenseValid
        {
            get { return LicenseMode(Product.Presetting) != Mode.Compact; }
        }

        public delegate void DgLicenseChanged(Product product, Mode mode);
        public static event DgLicenseChanged OnLicenseChange;

        // Synchronize all calls to LicenseChanged
        // @see https://docs.microsoft.com/en-us/dotnet/framework/reflection-and-codedom/how-to-raise-events-that-are-safe-for-multithreading
        // @see https://stackoverflow.com/questions/9564497/synchronizationcontext-example
        // @see https://www.telerik.com/blogs/asynchronous-events-the-right-way
        private static void RaiseSyncEvent(Product product, Mode mode)
        {
            // Send blocks the calling thread, often the timer thread, until the handler has
            // finished on the captured context.
            SynchronizationContext.Send(_ => OnLicenseChange?.Invoke(product, mode), null);
        }

        /// <summary>
        /// Runs on a thread-pool thread every 30 seconds. A valid protection licence renews every
        /// other known product; a lost one drops all products to Compact and raises an event for
        /// each.
        /// </summary>
        private static void OnCheckTimerElapsed(Object source, ElapsedEventArgs e)
        {
            if (OccupyProtectionLicense())
            {
                // The keys are copied first because OccupyLicense writes to _licenses while the
                // loop runs.
                var products = _licenses.Keys.Where(x => x != Product.Protection).ToArray();
                foreach (Product product in products)
                    OccupyLicense(product);
            }
            else
            {
                AbandonAllLicenses();
            }
        }

        /// <summary>
        /// Each product already held is released and taken again so the new hardware state is read.
        /// The event fires only when the mode differs from the one before. Failures are swallowed
        /// because this runs from the hardware's change notification.
        /// </summary>
        private static void HardwareChanged()
        {
            try
            {
                var products = _licenses.Keys.Where(x => x != Product.Protection).ToArray();
                // If the protection licence is gone, OccupyProtectionLicense has already abandoned
                // every product.
                if (!OccupyProtectionLicense())
                    return;

                foreach (Product product in products)
                {
                    var pMode = LicenseMode(product);
                    DoReleaseLicense(product);
                    DoOccupyLicense(product);
                    var cMode = LicenseMode(product);
                    if (pMode != cMode)
                        RaiseSyncEvent(product, cMode);
                }
            }
            catch
            {
                //empty
            }
        }

        /// <summary>
        /// Tests if there are any licences on the hardware key
        /// </summary>
        /// <param name="product">the product to check</param>
        /// <returns>true if the product is licensed</returns>
        public static bool ExistLicense(Product product)
        {
            lock (_mutex)
            {
                if (_hardware == null)
                    return false;

                return _hardware.ExistLicense(product);
            }
        }

        /// <summary>
        /// The licence is always replaced, so a failed or refused occupation leaves an empty
        /// Compact entry, never the old licence. No event is raised here; callers compare modes
        /// before and after.
        /// </summary>
        private static bool DoOccupyLicense(Product product)
        {
            lock (_mutex)
            {
                ILicenseGeneric licenseGeneric = new EmptyLicenseGeneric();

                try
                {
                    if (_hardware != null)
                    {
                        // Every product except Protection needs a non-Compact protection licence
                        // first, so Protection has to be occupied before anything else.
                        if (product == Product.Protection || LicenseMode(Product.Protection) != Mode.Compact)
                        {
                            licenseGeneric = _hardware.OccupyLicense(product);
                        }
                    }
                }
                catch
                {
                    //empty
                }
                _licenses[product] = licenseGeneric;
                return LicenseMode(product) != Mode.Compact;
            }
        }

        /// <summary>
        /// When the dongle no longer holds the protection licence, all products, Protection
        /// included, are set to Compact, and an event fires for each one that was not Compact.
        /// </summary>
        private static bool OccupyProtectionLicense()
        {
            bool result = false;
            if (ExistLicense(Product.Protection))
            {
                // Get our current license mode
                var pMode = LicenseMode(Product.Protection);
                result = DoOccupyLicense(Product.Protection);
                // Determine the new license mode
                var cMode = LicenseMode(Product.Protection);
                if (pMode != cMode)
                    RaiseSyncEvent(Product.Protection, cMode);
            }
            else
            {
                AbandonAllLicenses();
            }

            return result;
        }
        /// <summary>
        /// reserves the hardware lock for the lanrinor application
        /// returns true if the product is available after the call of this method
        /// Changes the mode for this product on success
        /// </summary>
        /// <param name="product">the product to reserve</param>
        /// <returns>true if the product is available after the call</returns>
        public static bool OccupyLicense(Product product)
        {
            try
            {
                // Protection takes its own path so that a missing protection licence also abandons
                // every other product.
                if (product == Product.Protection)
                    return OccupyProtectionLicense();

                // Get our current license mode
                var pMode = LicenseMode(product);
                bool result = DoOccupyLicense(product);
                // Determine the new license mode
                var cMode = LicenseMode(product);
                if (pMode != cMode)
                    RaiseSyncEvent(product, cMode);
                return result;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// reserves the hardware lock for the lanrinor application
        /// Fires event on mode transition to Mode.Compact
        /// </summary>
        /// <param name="products">Products to be occupied</param>
        /// <returns>Count of licenses that are available upon return</returns>
        public static int OccupyLicenses(params Product[] products)
        {
            int count = 0;
            foreach (Product product in products)
                count += OccupyLicense(product) ? 1 : 0;
            return count;
        }

        /// <summary>
        /// Without hardware or protection the product is only set to Compact locally. A product
        /// that is unknown or already Compact counts as released without touching the hardware.
        /// Returns false only when an exception is swallowed.
        /// </summary>
        private static bool DoReleaseLicense(Product product)
        {
            lock (_mutex)
            {
                try
                {
                    if (_hardware == null || LicenseMode(Product.Protection) == Mode.Compact)
                    {
                        AbandonLicense(product);
                        return true;
                    }
                    var license = License(product);
                    if (license == null || license.Mode == Mode.Compact)
                        return (true);
                    else
                    {
                        bool result = _hardware.ReleaseLicense(license);
                        // The entry is emptied even if the hardware release fails, so the product
                        // reads as Compact afterwards.
                        _licenses[product] = new EmptyLicenseGeneric();
                        return result;
                    }
                }
                catch
                {
                    // empty
                }
            }
            return false;
        }

        /// <summary>
        /// releases a hardware lock and the product is removed from the dictionary
        /// Fires event on mode transition from someting to Mode.Compact
        /// </summary>
        /// <param name="product">the product to release</param>
        /// <returns>status of the hardware release</returns>
        public static bool ReleaseLicense(Product product)
        {
            // Get our current license mode
            var pMode = LicenseMode(product);
            bool result = DoReleaseLicense(product);
            // Determine the new license mode
            var cMode = LicenseMode(product);
            if (pMode != cMode)
                RaiseSyncEvent(product, cMode);
            return result;
        }

        /// <summary>
        /// releases all product licenses by calling the ReleaseLicense method for all products
        /// Fires event on mode transition from someting to Mode.Compact
        /// </summary>
        /// <returns>count of deleted licenses</returns>
        public static int ReleaseAllLicenses()
        {
            int count = 0;
            // Keys are copied because ReleaseLicense replaces dictionary entries. Protection is
            // included; if it is released before other products, those are then only abandoned
            // locally.
            var products = _licenses.Keys.ToArray();
            foreach (Product product in products)
                count += ReleaseLicense(product) ? 1 : 0;
            return count;
        }


        /// <summary>
        /// Only the local entry is replaced; nothing is returned to the hardware. The product stays
        /// a key in the dictionary, so later timer ticks try to take it again.
        /// </summary>
        private static void AbandonLicense(Product product)
        {
            var pMode = LicenseMode(product);
            _licenses[product] = new EmptyLicenseGeneric();
            if (pMode != Mode.Compact)
                RaiseSyncEvent(product, Mode.Compact);
        }

        /// <summary>
        /// Release all the LanriNor hardware licences and firing for those that
        /// aren't already Mode.Compact an event indicating the mode change to Mode.Compact
        /// </summary>
        public static void AbandonAllLicenses()
        {
            var products = _licenses.Keys.ToArray();
            foreach (Product product in products)
                AbandonLicense(product);
        }

        /// <summary>
        /// Assigns license to results. Does not change the hardware lock assignement.
        /// </summary>
        /// <param name="product"></param>
        /// <returns>Does not throw an exception. Null on any errors</returns>
        public static ILicenseGeneric License(Product product)
        {
            try
            {
                // Reads without taking _mutex, even though timer and hardware-change threads write
                // the dictionary.
                if (_licenses.ContainsKey(product))
                    return _licenses[product];
            }
            catch
            {
                // emptys
            }
            return null;
        }

        /// <summary>
        /// the license mode indicating the available capabilities
        /// </summary>
        /// <param name="product">the product to check</param>
        /// <returns>
        /// Compact              if nothing is known about this product 
        /// Developer            if this is a developer license
        /// Demo                 if this is a demo license
        /// Partner              if this is a partner license
        /// Professional         if this is a productive license
        /// Exception            on error
        /// </returns>
        public static Mode LicenseMode(Product product)
        {
            try
            {
                var license = License(product);
                // 0 is Mode.Compact, so a product with no entry reads as Compact.
                return (license?.Mode ?? 0);
            }
            catch
            {
                // emptys
            }
            return Mode.Compact;
        }

        #region WTLicense.EmptyLicenseGeneric

        /// <summary>
        /// Placeholder for a product with no usable licence. Mode defaults to Compact, and
        /// AdditionalInformation is never null.
        /// </summary>
        class EmptyLicenseGeneric : ILicenseGeneric
        {
            public Mode Mode { get; set; }
            public string DisplayString { get; set; }
            public Dictionary<string, object> AdditionalInformation { get; set; } = new Dictionary<string, object>();
        }

        #endregion

        #region Enum Mode
        /// <summary>
        /// License capabilites.
        /// The numeric value is used to order the modes.
        /// Compact is the minimum capability mode and is indicated by a zero value.
        /// </summary>
        public enum Mode
        {
            Compact = 0,
            Developer = 1,
            Demo = 2,
            Partner = 3,
            Professional = 4
        }
        #endregion

        #region Enum Product
        public enum Product
        {
            /// <summary>
            /// This product is detection of hardware for further capability resolution
            /// </summary>
            Protection = 0,

            /// <summary>
            /// Our legacy product indicator
            /// </summary>
            ToolLibrary = 1,

            /// <summary>
            /// Our other legacy product indicator
            /// </summary>
            CNCArchive = 2,
            Logistic = 3,
            Process = 4,
            RCTool = 5,
            Reporting = 6,
            Presetting = 7,
            DBManager = 8,
            MeasureEquipment = 9,
            AssortmentSystem = 10,
            EnterpriceResourcePlanning = 11,
            ToolDispenser = 12,
            RMP = 13,
            CAM_CATIA_MILLING = 14,
            CAM_EdgeCAM_MILLING = 15,
            CAM_HyperMill_MILLING = 16,
            CAM_Mastercam_MILLING = 17,
            CAM_NX_MILLING = 18,
            CAM_ProNC_MILLING = 19,
            CAM_SolidCAM_MILLING = 20,
            CAM_TopSolidCAM_MILLING = 21,
            CAM_Vericut_MILLING = 22,
            CAM_Esprit_MILLING = 23,
            CAM_Esprit_TNG_MILLING = 24,
            CAM_TEBIS_MILLING = 25,
            CAM_CATIA_TURNING = 26,
            CAM_EdgeCAM_TURNING = 27,
            CAM_HyperMill_TURNING = 28,
            CAM_Mastercam_TURNING = 29,
            CAM_NX_TURNING = 30,
            CAM_ProNC_TURNING = 31,
            CAM_SolidCAM_TURNING = 32,
            CAM_TopSolidCAM_TURNING = 33,
            CAM_Vericut_TURNING = 34,
            CAM_Esprit_TURNING = 35,
            CAM_TEBIS_TURNING = 36,
            CAM_Esprit_TNG_TURNING = 37,
            CAM_3DEXPERIENCE_MILLING = 38,
            CAM_3DEXPERIENCE_TURNING = 39
        }
        #endregion
    }
}
