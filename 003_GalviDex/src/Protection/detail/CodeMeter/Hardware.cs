/*
 * Wraps a CodeMeter hardware key behind the ILicenseHardware contract, turning product requests
 * into WupiWrapper license checks and CodeMeter box queries. The constructor starts a background
 * loop that waits for CodeMeter events and then rebuilds the shared state. It then initialises
 * that state from the Protection license. The shared state records whether Protection was found,
 * in developer or regular form, and it decides the Mode of every license built later.
 * OccupyLicense builds a generic license and specialises it for some products, and ReleaseLicense
 * frees it again by product code.
 */
using CodeMeter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using GalviDex.Protection;

namespace GalviDex.Protection.detail.CodeMeter
{
    internal sealed class Hardware : ILicenseHardware
    {
        /// <summary>
        /// Every CmAccess2 call in this class opens the CodeMeter entry with this firm code.
        /// </summary>
        public static readonly uint FirmCode = 6000539;

        /// <summary>
        /// Numeric product codes passed to WupiWrapper are formed as a base plus an offset. For
        /// example, ToolLibrary is 10000 + 10 = 10010. Each turning code is one above its milling
        /// partner, so the NX pair is 10240 and 10241. Two codes sit on a separate 20000 base.
        /// </summary>
        private enum ProductCode
        {
            Protection = 10000,
            ToolLibrary = 10000 + 10,
            CNCArchive = 10000 + 20,
            Logistic = 10000 + 30,
            Process = 10000 + 40,
            RCTool = 10000 + 50,
            Presetting = 10000 + 100,
            DBManager = 10000 + 110,
            MeasureEquipment = 10000 + 120,
            AssortmentSystem = 10000 + 130,
            EnterpriceResourcePlanning = 10000 + 140,
            ToolDispenser = 10000 + 150,
            Reporting = 10000 + 160,
            RMP = 10000 + 170,
            CAM_CATIA_MILLING = 10000 + 200,
            CAM_EdgeCAM_MILLING = 10000 + 210,
            CAM_HyperMill_MILLING = 10000 + 220,
            CAM_Mastercam_MILLING = 10000 + 230,
            CAM_NX_MILLING = 10000 + 240,
            CAM_ProNC_MILLING = 10000 + 250,
            CAM_SolidCAM_MILLING = 10000 + 260,
            CAM_TopSolidCAM_MILLING = 10000 + 270,
            CAM_Vericut_MILLING = 10000 + 280,
            CAM_Esprit_MILLING = 10000 + 290,
            CAM_TEBIS_MILLING = 10000 + 300,
            CAM_Esprit_TNG_MILLING = 10000 + 310,
            CAM_CATIA_TURNING = 10000 + 201,
            CAM_EdgeCAM_TURNING = 10000 + 211,
            CAM_HyperMill_TURNING = 10000 + 221,
            CAM_Mastercam_TURNING = 10000 + 231,
            CAM_NX_TURNING = 10000 + 241,
            CAM_ProNC_TURNING = 10000 + 251,
            CAM_SolidCAM_TURNING = 10000 + 261,
            CAM_TopSolidCAM_TURNING = 10000 + 271,
            CAM_Vericut_TURNING = 10000 + 281,
            CAM_Esprit_TURNING = 10000 + 291,
            CAM_TEBIS_TURNING = 10000 + 301,
            CAM_Esprit_TNG_TURNING = 10000 + 311,
            CAM_3DEXPEREINCE_MILLING = 20000+11,
            CAM_3DEXPEREINCE_TURNING = 20000+12
        };

        /// <summary>
        /// Maps every WTLicense.Product that this class handles to its numeric code. Indexing it
        /// with a product that is not a key throws KeyNotFoundException. ExistLicense turns that
        /// into false, while OccupyLicense and the internal lookups let it propagate.
        /// </summary>
        private readonly Dictionary<WTLicense.Product, ProductCode> _licenses = new Dictionary<WTLicense.Product, ProductCode>(){
                        { WTLicense.Product.Protection, ProductCode.Protection},
                        { WTLicense.Product.ToolLibrary, ProductCode.ToolLibrary},
                        { WTLicense.Product.CNCArchive, ProductCode.CNCArchive},
                        { WTLicense.Product.Logistic, ProductCode.Logistic },
                        { WTLicense.Product.Process, ProductCode.Process },
                        { WTLicense.Product.RCTool, ProductCode.RCTool },
                        { WTLicense.Product.Presetting, ProductCode.Presetting },
                        { WTLicense.Product.DBManager, ProductCode.DBManager },
                        { WTLicense.Product.MeasureEquipment, ProductCode.MeasureEquipment },
                        { WTLicense.Product.AssortmentSystem, ProductCode.AssortmentSystem },
                        { WTLicense.Product.EnterpriceResourcePlanning, ProductCode.EnterpriceResourcePlanning },
                        { WTLicense.Product.ToolDispenser, ProductCode.ToolDispenser },
                        { WTLicense.Product.Reporting, ProductCode.Reporting },
                        { WTLicense.Product.RMP, ProductCode.RMP },
                        { WTLicense.Product.CAM_CATIA_MILLING, ProductCode.CAM_CATIA_MILLING },
                        { WTLicense.Product.CAM_EdgeCAM_MILLING, ProductCode.CAM_EdgeCAM_MILLING },
                        { WTLicense.Product.CAM_HyperMill_MILLING, ProductCode.CAM_HyperMill_MILLING },
                        { WTLicense.Product.CAM_Mastercam_MILLING, ProductCode.CAM_Mastercam_MILLING },
                        { WTLicense.Product.CAM_NX_MILLING, ProductCode.CAM_NX_MILLING },
                        { WTLicense.Product.CAM_ProNC_MILLING, ProductCode.CAM_ProNC_MILLING },
                        { WTLicense.Product.CAM_SolidCAM_MILLING, ProductCode.CAM_SolidCAM_MILLING },
                        { WTLicense.Product.CAM_TopSolidCAM_MILLING, ProductCode.CAM_TopSolidCAM_MILLING },
                        {WTLicense.Product.CAM_Vericut_MILLING, ProductCode.CAM_Vericut_MILLING },
                        {WTLicense.Product.CAM_Esprit_MILLING, ProductCode.CAM_Esprit_MILLING },
                        {WTLicense.Product.CAM_TEBIS_MILLING, ProductCode.CAM_TEBIS_MILLING },
                        {WTLicense.Product.CAM_Esprit_TNG_MILLING, ProductCode.CAM_Esprit_TNG_MILLING },
                        { WTLicense.Product.CAM_3DEXPERIENCE_MILLING, ProductCode.CAM_3DEXPEREINCE_MILLING},
                        { WTLicense.Product.CAM_CATIA_TURNING, ProductCode.CAM_CATIA_TURNING },
                        { WTLicense.Product.CAM_EdgeCAM_TURNING, ProductCode.CAM_EdgeCAM_TURNING },
                        { WTLicense.Product.CAM_HyperMill_TURNING, ProductCode.CAM_HyperMill_TURNING },
                        { WTLicense.Product.CAM_Mastercam_TURNING, ProductCode.CAM_Mastercam_TURNING },
                        { WTLicense.Product.CAM_NX_TURNING, ProductCode.CAM_NX_TURNING },
                        { WTLicense.Product.CAM_ProNC_TURNING, ProductCode.CAM_ProNC_TURNING },
                        { WTLicense.Product.CAM_SolidCAM_TURNING, ProductCode.CAM_SolidCAM_TURNING },
                        { WTLicense.Product.CAM_TopSolidCAM_TURNING, ProductCode.CAM_TopSolidCAM_TURNING },
                        { WTLicense.Product.CAM_Vericut_TURNING, ProductCode.CAM_Vericut_TURNING },
                        { WTLicense.Product.CAM_Esprit_TURNING,ProductCode.CAM_Esprit_TURNING },
                        { WTLicense.Product.CAM_TEBIS_TURNING,  ProductCode.CAM_TEBIS_TURNING},
                        { WTLicense.Product.CAM_Esprit_TNG_TURNING, ProductCode.CAM_Esprit_TNG_TURNING },
                        { WTLicense.Product.CAM_3DEXPERIENCE_TURNING, ProductCode.CAM_3DEXPEREINCE_TURNING},

                        };

        /// <summary>
        /// Snapshot of what the Protection license showed at the last initialisation. Because it is
        /// a struct held in a field, assignments to state.state and state.license change the field
        /// in place.
        /// </summary>
        internal struct State
        {
            public enum States
            {
                Invalid = 0,
                Developer = 1,
                Regular = 2
            }
            public States state;
            public ILicenseGeneric license;
        }
        /// <summary>
        /// Written by the constructor, by ExistLicense and by the background loop through
        /// InitInternalState, and read by OccupyLicense, ReleaseLicense and RetrieveGenericLicense.
        /// </summary>
        private State state;
        private readonly BackgroundWorker _hwChangeCheckWorker;

        public Hardware()
        {
            // Progress reporting is enabled, but the worker's only handler is HardwareChangeCheck,
            // which never returns normally.
            _hwChangeCheckWorker = new BackgroundWorker { WorkerReportsProgress = true };
            _hwChangeCheckWorker.DoWork += HardwareChangeCheck;
            // The worker is started before the state is initialised below, so a hardware event can
            // trigger InitInternalState on the worker thread while this constructor runs it too.
            _hwChangeCheckWorker.RunWorkerAsync();

            try
            {
                // Any failure during initialisation leaves the object usable but Invalid.
                // OccupyLicense and ReleaseLicense then refuse, until ExistLicense or a hardware
                // event re-initialises it.
                InitInternalState();
            }
            catch (Exception)
            {
                state.state = State.States.Invalid;
                state.license = null;
            }
        }

        /// <summary>
        /// Returns null when no entry for FirmCode can be opened locally or over the LAN. Otherwise
        /// it reads the version from that entry and releases the handle before returning.
        /// </summary>
        public override Version HardwareVersion()
        {
            Version version = null;
            Api api = new Api();
            CmAccess2 parameter = new CmAccess2();
            parameter.FirmCode = FirmCode;
            HCMSysEntry handle = api.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL_LAN, parameter);
            if (null != handle)
            {
                version = api.CmGetVersion(handle);
                api.CmRelease(handle);
            }
            return version;
        }

        /// <summary>
        /// Lists every box visible through the FirmCode entry, keyed by its serial number string.
        /// Two boxes with the same display string keep only the later one. With no handle, or no
        /// boxes, the result is empty rather than null.
        /// </summary>
        public override Dictionary<string, HardwareInformation> HardwareInformation()
        {
            Dictionary<string, HardwareInformation> hwInfo = new Dictionary<string, HardwareInformation>();
            Api api = new Api();
            CmAccess2 parameter = new CmAccess2();
            parameter.FirmCode = FirmCode;
            HCMSysEntry handle = api.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL_LAN, parameter);
            if (null != handle)
            {
                CmBoxInfo[] boxInfos = api.CmGetBoxes(handle, CmGetBoxesOption.CM_GETBOXES_ALLPORTS);
                if (null != boxInfos)
                {
                    for (int i = 0; i < boxInfos.Length; ++i)
                    {
                        HardwareInformation info = QueryHardwareInformation(boxInfos[i]);
                        hwInfo[info.DisplayString] = info;
                    }
                }
                api.CmRelease(handle);
            }
            return hwInfo;
        }

        public override bool ExistLicense(WTLicense.Product section)
        {
            try
            {
                // Throws for a product missing from _licenses, and the outer catch turns that into
                // false.
                var code = (int)_licenses[section];
                if (WupiWrapper.CheckLicense(code))
                {
                    try
                    {
                        // The check is only a probe, so the license is freed at once and no
                        // allocation is held by asking.
                        WupiWrapper.FreeLicense(code);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    try
                    {
                        // Lazily re-initialises after an earlier failure once any product is
                        // found. Protection is excluded because InitInternalState itself calls
                        // ExistLicense(Protection), and allowing it would recurse. Errors here are
                        // swallowed, so the method still reports true.
                        if ((state.state == State.States.Invalid) && (section != WTLicense.Product.Protection))
                        {
                            InitInternalState();
                        }
                    }
                    catch
                    {
                    }
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null when the state is Invalid or the product's check fails. CNCArchive and
        /// Logistic results are rebuilt as their specialised types around the generic license.
        /// Every other product returns the generic one. The FreeLicense that balances this is done
        /// by ReleaseLicense.
        /// </summary>
        public override ILicenseGeneric OccupyLicense(WTLicense.Product section)
        {
            if (State.States.Invalid == state.state)
                return null;


            ILicenseGeneric license = RetrieveGenericLicense(section);

            if (null != license)
            {
                switch (section)
                {
                    case WTLicense.Product.CNCArchive:
                        license = RetrieveCNCArchiveLicense((CodeMeterLicenseGeneric)license);
                        break;

                    case WTLicense.Product.Logistic:
                        license = RetrieveLogisticLicense((CodeMeterLicenseGeneric)license);
                        break;
                }
            }

            return license;
        }

        public override bool ReleaseLicense(ILicenseGeneric license)
        {
            if (State.States.Invalid == state.state)
                return false;

            // The cast must succeed for the null check to be reached. The license's ProductCode
            // identifies what FreeLicense gives back.
            var generic = (ILicenseCodeMeter)license;
            if (generic == null)
                throw new Exception("invalid license!");

            return WupiWrapper.FreeLicense(generic.ProductCode);
        }

        /// <summary>
        /// Static probe that needs no instance or state. It returns true if an entry for FirmCode
        /// can be opened, and it releases the handle immediately.
        /// </summary>
        public static bool CheckForHardware()
        {
            Api api = new Api();
            CmAccess2 parameter = new CmAccess2();
            HCMSysEntry handle = null;

            parameter.FirmCode = FirmCode;
            handle = api.CmAccess2(CmAccessOption.CM_ACCESS_LOCAL_LAN, parameter);
            if (null != handle)
            {
                api.CmRelease(handle);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Rebuilds the state from scratch. It starts at Invalid, so a failure at any step leaves
        /// the object Invalid. Exceptions, such as a missing version-options entry at the indexer,
        /// propagate to the caller.
        /// </summary>
        private void InitInternalState()
        {
            state.state = State.States.Invalid;
            state.license = null;

            var code = (int)_licenses[WTLicense.Product.Protection];

            // ExistLicense probes and frees Protection. The following CheckLicense then checks it
            // again before the license is built.
            if (true == ExistLicense(WTLicense.Product.Protection))
            {
                if (true == WupiWrapper.CheckLicense(code))
                {
                    // This first retrieval runs while the state is still Invalid, so its Mode
                    // falls to Compact. It is used only to read the version options.
                    state.license = RetrieveGenericLicense(WTLicense.Product.Protection);
                    if (null != state.license)
                    {
                        int option = (int)(state.license.AdditionalInformation[WupiEngine.QueryInfoOption.QP_license_versionoptions.ToString()]);
                        // The developer state needs every bit of the developer flag set in the
                        // version options. Any other value, including zero, gives Regular.
                        if (((option & ((int)WupiEngine.WupiLicenseVersionOptions.wupi_licenseversionoption_developer))) == (int)WupiEngine.WupiLicenseVersionOptions.wupi_licenseversionoption_developer)
                        {
                            state.state = State.States.Developer;
                        }
                        else
                        {
                            state.state = State.States.Regular;
                        }
                        // Retrieved again now that the state is Developer or Regular, so the
                        // stored license carries the matching Mode instead of Compact.
                        state.license = RetrieveGenericLicense(WTLicense.Product.Protection);
                    }
                    else
                    {
                        state.state = State.States.Invalid;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Collects the queryable values for one product code into a dictionary keyed by the option
        /// name string. A query that returns -1 is treated as not available, and its key is left
        /// out. Callers that index a key directly therefore throw when that query failed.
        /// </summary>
        private Dictionary<string, object> QueryInformation(int id)
        {

            Dictionary<string, object> info = new Dictionary<string, object>();

            // Local function that captures id and info. It converts a raw value with fn only after
            // the -1 check passes.
            void AddValidInfo(WupiEngine.QueryInfoOption opt, Func<int, object> fn)
            {
                var code = WupiWrapper.QueryInfo(id, opt);
                if (-1 != code)
                    info[opt.ToString()] = fn(code);
            }

                AddValidInfo(WupiEngine.QueryInfoOption.QP_decimal_symbol, opt => opt);
                AddValidInfo(WupiEngine.QueryInfoOption.QP_license_versionoptions, opt => opt);
                AddValidInfo(WupiEngine.QueryInfoOption.QP_language_id, opt => opt);
                AddValidInfo(WupiEngine.QueryInfoOption.QP_process_id, opt => opt);

                // The raw int is reinterpreted as unsigned, so a negative value such as -2 comes
                // out as 4294967294.
                AddValidInfo(WupiEngine.QueryInfoOption.QP_license_id, opt => (uint)opt);

                // Time values are seconds added to a fixed base date, so 86400 becomes exactly one
                // day after that base.
                AddValidInfo(WupiEngine.QueryInfoOption.QP_time_font, opt => new DateTime(2000, 1, 1).AddSeconds(opt));
                AddValidInfo(WupiEngine.QueryInfoOption.QP_expiration_start_time, opt => new DateTime(2000, 1, 1).AddSeconds(opt));
                AddValidInfo(WupiEngine.QueryInfoOption.QP_expiration_end_time, opt => new DateTime(2000, 1, 1).AddSeconds(opt));
                AddValidInfo(WupiEngine.QueryInfoOption.QP_activation_time, opt => new DateTime(2000, 1, 1).AddSeconds(opt));
                AddValidInfo(WupiEngine.QueryInfoOption.QP_transfer_time, opt => new DateTime(2000, 1, 1).AddSeconds(opt));
                AddValidInfo(WupiEngine.QueryInfoOption.QP_build_date, opt => new DateTime(2000, 1, 1).AddSeconds(opt));

                // Stored as the enum member's name. A value with no matching member gives its
                // number as text.
                AddValidInfo(WupiEngine.QueryInfoOption.QP_license_type, opt => ((WupiEngine.LicenseType)opt).ToString());

            return info;
        }

        /// <summary>
        /// Returns null when the product's check fails. Otherwise it builds a license whose Mode
        /// comes from the current state and whose AdditionalInformation holds the product's query
        /// results.
        /// </summary>
        private CodeMeterLicenseGeneric RetrieveGenericLicense(WTLicense.Product section)
        {
            var code = (int)_licenses[section];
            if (false == WupiWrapper.CheckLicense(code))
                return null;

            var license = new CodeMeterLicenseGeneric();

            license.ProductCode = code;
            switch (state.state)
            {
                case State.States.Developer:
                    license.Mode = WTLicense.Mode.Developer;
                    break;

                case State.States.Regular:
                    // For a regular key, a positive expiration start time gives Partner, then a
                    // positive time value gives Demo, and otherwise Professional. A -1 from a
                    // failed query is not positive, so it counts as absent.
                    if (WupiWrapper.QueryInfo(code, WupiEngine.QueryInfoOption.QP_expiration_start_time) > 0)
                        license.Mode = WTLicense.Mode.Partner;
                    else if (WupiWrapper.QueryInfo(code, WupiEngine.QueryInfoOption.QP_time_font) > 0)
                        license.Mode = WTLicense.Mode.Demo;
                    else
                        license.Mode = WTLicense.Mode.Professional;
                    break;

                default:
                    // Reached when the state is Invalid, which is how the first retrieval inside
                    // InitInternalState ends up Compact.
                    license.Mode = WTLicense.Mode.Compact;
                    break;
            }

            license.AdditionalInformation = QueryInformation(code);
            // Joins license id, FirmCode, numeric code and product name with colons. For
            // ToolLibrary with license id 42, this gives 42, then FirmCode, then
            // 10010:ToolLibrary. The ?. guards only a null value, because a missing license id key
            // throws at the indexer.
            license.DisplayString = license.AdditionalInformation[WupiEngine.QueryInfoOption.QP_license_id.ToString()]?.ToString() + ":" + FirmCode.ToString() + ":" + code.ToString() + ":" + section.ToString();

            return license;
        }

        private CodeMeterLicenseCNCArchive RetrieveCNCArchiveLicense(CodeMeterLicenseGeneric generic)
        {
            // For this product, IsModule is true only when the version-options query returns
            // exactly 1. Any other value, including -1, gives false.
            var license = new CodeMeterLicenseCNCArchive(generic)
            {
                IsModule = WupiWrapper.QueryInfo(generic.ProductCode, WupiEngine.QueryInfoOption.QP_license_versionoptions) == 1
            };
            return license;
        }

        private CodeMeterLicenseLogistic RetrieveLogisticLicense(CodeMeterLicenseGeneric generic)
        {
            // Sites takes the raw version-options value. Unlike in QueryInformation, -1 is not
            // filtered out.
            var license = new CodeMeterLicenseLogistic(generic)
            {
                Sites = WupiWrapper.QueryInfo(generic.ProductCode, WupiEngine.QueryInfoOption.QP_license_versionoptions)
            };
            return license;
        }

        /// <summary>
        /// Copies the box's version, mask, serial and key ids into a string-keyed dictionary. The
        /// serial number is also used as the display string, which HardwareInformation uses as the
        /// dictionary key.
        /// </summary>
        private HardwareInformation QueryHardwareInformation(CmBoxInfo info)
        {
            var hwInfo = new HardwareInformation();

            hwInfo.DisplayString = info.SerialNumber.ToString();
            hwInfo.AdditionalInformation = new Dictionary<string, object>();
            hwInfo.AdditionalInformation["MajorVersion"] = info.MajorVersion;
            hwInfo.AdditionalInformation["MinorVersion"] = info.MinorVersion;
            hwInfo.AdditionalInformation["BoxMask"] = info.BoxMask;
            hwInfo.AdditionalInformation["SerialNumber"] = info.SerialNumber;
            hwInfo.AdditionalInformation["BoxKeyId"] = info.BoxKeyId;
            hwInfo.AdditionalInformation["UserKeyId"] = info.UserKeyId;

            return hwInfo;
        }

        /// <summary>
        /// Runs on the worker thread with no exit from the loop. Each pass waits in CmCheckEvents
        /// for any listed box, network, entry or server event. It then rebuilds the state and
        /// raises EmitHardwareChanged.
        /// </summary>
        private void HardwareChangeCheck(object sender, DoWorkEventArgs e)
        {
            var api = new Api();
            while (true)
            {
                api.CmCheckEvents(CmCheckEventsOption.CM_CE_BOXREMOVED | CmCheckEventsOption.CM_CE_BOXREPLACED | CmCheckEventsOption.CM_CE_BOXADDED | CmCheckEventsOption.CM_CE_NETWORKLOST | CmCheckEventsOption.CM_CE_NETWORKREPLACED | CmCheckEventsOption.CM_CE_ENTRYMODIFIED | CmCheckEventsOption.CM_CE_SERVER_TERMINATED | CmCheckEventsOption.CM_CE_BOXENABLED | CmCheckEventsOption.CM_CE_BOXDISABLED | CmCheckEventsOption.CM_CE_BOXFRIENDLYNAMEMODIFIED);
                try
                {
                    // Failures are swallowed on purpose so one bad pass does not end monitoring.
                    // The next event triggers another attempt.
                    InitInternalState();
                }
                catch
                {
                }
                try
                {
                    EmitHardwareChanged();
                }
                catch
                {
                }
            }
        }
    }
}
