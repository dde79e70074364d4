/*
 * Static pass-throughs to WupiEngine's Wupi that check, free or query a license by its integer
 * number and return the library's result unchanged.
 */
using WupiEngine;

namespace GalviDex.Protection.detail.CodeMeter
{
    class WupiWrapper
    {
        public static bool CheckLicense(int license)
        {
            bool retVal = true;
            retVal = Wupi.CheckLicense(license);

            return retVal;
        }

        public static bool FreeLicense(int license)
        {
            bool retVal = true;
            retVal = Wupi.FreeLicense(license);

            return retVal;
        }

        public static int QueryInfo(int licenseList, QueryInfoOption opt)
        {
            return Wupi.QueryInfo(licenseList, opt);
        }
    }
}
