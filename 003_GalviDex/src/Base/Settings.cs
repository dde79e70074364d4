using System;

namespace GalviDex.Base
{
    public enum QuietModes
    {
        False,
        True,
    }

    public enum WTAccountTypes
    {
        InStock = 1,
        InUse = 2,
        Ordered = 3,
    }

    /// <summary>
    /// The program's folders; settings and resource files lie beside the program.
    /// </summary>
    public static class WTIO
    {
        public static string ApplicationRootDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static string ApplicationDataRootDirectory => AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>
    /// Settings of this session.
    /// </summary>
    public class TempSettings
    {
        private static readonly TempSettings _instance = new TempSettings();

        public static TempSettings GetInstance() => _instance;

        /// <summary>
        /// The login name, which is the suite user's name.
        /// </summary>
        public string UserName => Environment.UserName;
    }

    /// <summary>
    /// The suite's settings, stored in the AppSettings table.
    /// </summary>
    public class AppSettings
    {
        private readonly WTDataProvider _wtdp;

        private AppSettings(WTDataProvider wtdp)
        {
            _wtdp = wtdp;
        }

        public static AppSettings GetInstance(WTDataProvider wtdp = null) => new AppSettings(wtdp ?? WTDataProvider.WTDP);

        private string GetSetting(string name) =>
            _wtdp.GetScalar<string>("SELECT Value FROM AppSettings WHERE Name=@Name;", new string[] { "@Name" }, new object[] { name });

        /// <summary>
        /// The Materials column that holds the material norm value, e.g. DIN.
        /// </summary>
        public string MaterialField1 => GetSetting("MaterialField1");
    }

    /// <summary>
    /// Messages of one module in the user's language, stored in the LanguageMessages table.
    /// </summary>
    public class WTLanguage
    {
        private readonly string _module;

        private WTLanguage(string module)
        {
            _module = module;
        }

        public static WTLanguage GetInstance(string module) => new WTLanguage(module);

        /// <summary>
        /// The language's message, or the given default when there is none.
        /// </summary>
        public string GetMsgSafe(int msgId, string defaultMsg)
        {
            string msg = WTDataProvider.WTDP?.GetScalar<string>("SELECT Msg FROM LanguageMessages WHERE Module=@Module AND MsgId=@MsgId;",
                new string[] { "@Module", "@MsgId" }, new object[] { _module, msgId });
            return string.IsNullOrEmpty(msg) ? defaultMsg : msg;
        }
    }
}
