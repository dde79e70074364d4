/*
 * Checks the behaviour with no licence hardware and no licence granted. WTMakeList's private
 * IsLicenseValid refuses, the registry protection reports Compact, and WTLicense occupies nothing
 * and keeps every product in Compact mode, even after release and abandon.
 */
using System.Linq;
using System.Reflection;
using GalviDex.Base;
using GalviDex.Protection;
using WTMakeList;
using Xunit;

namespace Suite.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void WTMakeList_licence_check_refuses_without_a_licence_box()
        {
            // IsLicenseValid is private and static, so it is reached through reflection and
            // invoked with no target.
            var isLicenseValid = typeof(modmain).GetMethod("IsLicenseValid", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.False((bool)isLicenseValid.Invoke(null, null));
            Assert.Equal(WTKeyLicense.Compact, WTRegistryProtection.GetInstance().GetLicense());
        }

        [Fact]
        public void Without_hardware_every_product_stays_Compact_and_nothing_is_granted()
        {
            var products = new[] { WTLicense.Product.Protection, WTLicense.Product.ToolLibrary, WTLicense.Product.CNCArchive, WTLicense.Product.Logistic };
            Assert.False(WTLicense.OccupyLicense(WTLicense.Product.ToolLibrary));
            Assert.Equal(0, WTLicense.OccupyLicenses(products));
            Assert.False(WTLicense.ExistLicense(WTLicense.Product.Protection));
            Assert.All(products, p => Assert.Equal(WTLicense.Mode.Compact, WTLicense.LicenseMode(p)));

            // ReleaseAllLicenses is expected to return the number of entries in Licenses even
            // though none was occupied.
            Assert.Equal(WTLicense.Licenses.Count, WTLicense.ReleaseAllLicenses());
            WTLicense.AbandonAllLicenses();
            Assert.All(WTLicense.Licenses.Keys, p => Assert.Equal(WTLicense.Mode.Compact, WTLicense.LicenseMode(p)));
            Assert.Empty(WTLicense.HardwareInformation);
            Assert.Null(WTLicense.HardwareVersion);
        }
    }
}
