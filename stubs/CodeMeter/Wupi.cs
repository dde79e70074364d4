// Stand-in for the WUPI licence API on top of CodeMeter. It always refuses: no licence is granted,
// none can be freed, and every query answers -1 (no value).
namespace WupiEngine
{
    public enum QueryInfoOption
    {
        QP_decimal_symbol,
        QP_license_versionoptions,
        QP_language_id,
        QP_process_id,
        QP_license_id,
        QP_time_font,
        QP_expiration_start_time,
        QP_expiration_end_time,
        QP_activation_time,
        QP_transfer_time,
        QP_build_date,
        QP_license_type,
    }

    public enum WupiLicenseVersionOptions
    {
        wupi_licenseversionoption_developer = 0x01,
    }

    public enum LicenseType
    {
        Unknown = 0,
        Dongle = 1,
        Activation = 2,
    }

    public static class Wupi
    {
        public static bool CheckLicense(int productCode) => false;

        public static bool FreeLicense(int productCode) => false;

        public static int QueryInfo(int productCode, QueryInfoOption option) => -1;
    }
}
