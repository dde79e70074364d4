using System.Configuration;
using GalviDex.Base;
using GalviDex.Platform.WTEntities;

namespace GalviDex.Platform
{
    /// <summary>
    /// Base of the suite's programs: their language and database.
    /// </summary>
    public class WTApplication
    {
        public static string AppId { get; private set; }

        public static WTLanguage WTLang { get; private set; }

        public static WTDataProvider WTDP => WTDataProvider.WTDP;

        /// <summary>
        /// Sets up the program with the messages of languageId; openDatabase opens the database of
        /// the connection string "WTDatabase" in the program's settings.
        /// </summary>
        public static void InitializeSynchronous(string appId, string languageId, bool openDatabase)
        {
            AppId = appId;
            WTLang = WTLanguage.GetInstance(languageId);
            if (openDatabase)
                WTDataProvider.WTDP = new WTDataProvider(ConfigurationManager.ConnectionStrings["WTDatabase"].ConnectionString);
        }
    }

    public class WTTechApplication : WTApplication
    {
        public static AppUser appUser;
    }
}
