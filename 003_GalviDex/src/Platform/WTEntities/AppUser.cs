using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    /// <summary>
    /// A user of the suite. Rights come through the user's roles.
    /// </summary>
    [DBTable("AppUsers", "AppUserId")]
    public class AppUser : WTDataBound
    {
        private int _AppUserId;
        private string _Name;

        [DBFieldInt()]
        public int AppUserId
        {
            get => _AppUserId;
            set => SetField(ref _AppUserId, value);
        }

        [DBFieldString()]
        public string Name
        {
            get => _Name;
            set => SetField(ref _Name, value);
        }

        public AppUser(WTDataProvider wtdp = null, long appUserId = 0) : base(wtdp)
        {
            AppUserId = (int)appUserId;
        }

        /// <summary>
        /// The user of that name, or null when there is none.
        /// </summary>
        public static AppUser GetUserByName(WTDataProvider wtdp, string name)
        {
            int? id = wtdp.GetScalar<int?>("SELECT AppUserId FROM AppUsers WHERE Name=@Name;", new string[] { "@Name" }, new object[] { name });
            if (!id.HasValue)
                return null;
            var user = new AppUser(wtdp, id.Value);
            user.FillData(true);
            return user;
        }

        /// <summary>
        /// True when any of the user's roles grants the right.
        /// </summary>
        public bool GetRight(string right)
        {
            return WTDP.GetScalar<long>(
                "SELECT COUNT(*) FROM UserRoleRights INNER JOIN AppUserRoleLinks ON AppUserRoleLinks.UserRoleId = UserRoleRights.UserRoleId "
                + "WHERE AppUserRoleLinks.AppUserId=@AppUserId AND UserRoleRights.RightName=@RightName;",
                new string[] { "@AppUserId", "@RightName" }, new object[] { AppUserId, right }) > 0;
        }
    }
}
