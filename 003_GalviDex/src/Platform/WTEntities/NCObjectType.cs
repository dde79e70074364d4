/*
 * Maps rows of the NCObjectTypes table onto entities that hold a caption, the server application
 * and internal server type, file-name rules, a file format, an icon and usage flags. Each
 * enum-typed property wraps an int-backed DB field, so only the int is stored and read. The entity
 * also has helpers that check for attached NCObjectsFiles, delete them, find type numbers for an
 * internal server type and add default paths for every machine. Two list classes load these
 * entities: one sorts them by caption, and the other loads only the types granted to a user's
 * roles through NCRoleObjectTypes and AppUserRoleLinks.
 */
using System;
using System.Linq;
using GalviDex.Base;
using GalviDex.Shared.Enums;

namespace GalviDex.Platform.WTEntities
{
    /// <summary>
    /// Nr is the key that the members below work with: DBInsert returns it, the attached-files
    /// queries filter on it and the machine paths are added under it.
    /// </summary>
    [DBTable("NCObjectTypes", "ID", KeyName = "Nr")]
    public class NCObjectTypeBase : WTAutoNrEntity
    {
        private string _Caption;
        private string _Descript;
        private int _ServerAppTypeAsInt;
        private string _ServerAppName;
        private int _InternalServerTypeAsInt;
        private bool _EnableRCTool;
        private string _FileExtension;
        private int _FileNameTypeAsInt;
        private bool _FileNameTypeFixed;
        private int _FileNameLengthMax;
        private bool _FileNameLengthFixed;
        private int _FileFormatAsInt;
        private byte[] _FileIcon;
        private bool _UseOnCopy;
        private bool _UseFile;
        private bool _UseOnExport;

        #region Properties mapped onto DB fields

        [DBFieldString()]
        public string Caption
        {
            get => _Caption;
            set => SetField(ref _Caption, value);
        }

        [DBFieldString()]
        public string Descript
        {
            get => _Descript;
            set => SetField(ref _Descript, value);
        }

        /// <summary>
        /// Stored in the ServerAppType column as an int, with SERVER_APP_TYPE.Internal as the
        /// default; ServerAppType casts to and from it, so a stored value with no enum member still
        /// reads back as an unnamed enum value.
        /// </summary>
        [DBFieldInt(DBFieldName = "ServerAppType", DefaultValue = SERVER_APP_TYPE.Internal)]
        public int ServerAppTypeAsInt
        {
            get => _ServerAppTypeAsInt;
            set => SetField(ref _ServerAppTypeAsInt, value);
        }

        public SERVER_APP_TYPE ServerAppType
        {
            get => (SERVER_APP_TYPE)ServerAppTypeAsInt;
            set => ServerAppTypeAsInt = (int)value;
        }

        [DBFieldString()]
        public string ServerAppName
        {
            get => _ServerAppName;
            set => SetField(ref _ServerAppName, value);
        }

        [DBFieldInt(DBFieldName = "InternalServerType", DefaultValue = INTERNAL_SERVER_TYPE.NC_CODE)]
        public int InternalServerTypeAsInt
        {
            get => _InternalServerTypeAsInt;
            set => SetField(ref _InternalServerTypeAsInt, value);
        }

        public INTERNAL_SERVER_TYPE InternalServerType
        {
            get => (INTERNAL_SERVER_TYPE)InternalServerTypeAsInt;
            set => InternalServerTypeAsInt = (int)value;
        }

        /// <summary>
        /// Used only by EnableRCTool, which switches its source of truth for WZL types.
        /// </summary>
        private bool IsWZL => InternalServerType == INTERNAL_SERVER_TYPE.WZL;

        /// <summary>
        /// Only WZL and NCFOLDER count as internal; NC_CODE, the column default, does not.
        /// </summary>
        public bool IsInternalType => InternalServerType == INTERNAL_SERVER_TYPE.WZL || InternalServerType == INTERNAL_SERVER_TYPE.NCFOLDER;

        [DBFieldBool()]
        public bool EnableRCTool
        {
            // For WZL types the getter ignores the stored flag and returns the application's
            // TrackToolLists setting, while the setter still stores the value, so reading back can
            // differ from what was set.
            get => IsWZL ? AppSettings.GetInstance().TrackToolLists : _EnableRCTool;
            set => SetField(ref _EnableRCTool, value);
        }

        [DBFieldString()]
        public string FileExtension
        {
            get => _FileExtension;
            set => SetField(ref _FileExtension, value);
        }

        [DBFieldInt(DBFieldName = "FileNameType", DefaultValue = FILENAME_TYPE.NCFName)]
        public int FileNameTypeAsInt
        {
            get => _FileNameTypeAsInt;
            set => SetField(ref _FileNameTypeAsInt, value);
        }

        public FILENAME_TYPE FileNameType
        {
            get => (FILENAME_TYPE)FileNameTypeAsInt;
            set => FileNameTypeAsInt = (int)value;
        }

        [DBFieldBool()]
        public bool FileNameTypeFixed
        {
            get => _FileNameTypeFixed;
            set => SetField(ref _FileNameTypeFixed, value);
        }

        public bool FileNameChangeDenied
        {
            // Both conditions must hold: NCFName with FileNameTypeFixed true gives true, while
            // FileName with FileNameTypeFixed true, or any type that is not fixed, gives false.
            get => FileNameType != FILENAME_TYPE.FileName && FileNameTypeFixed;
        }

        [DBFieldInt()]
        public int FileNameLengthMax
        {
            get => _FileNameLengthMax;
            set => SetField(ref _FileNameLengthMax, value);
        }

        [DBFieldBool()]
        public bool FileNameLengthFixed
        {
            get => _FileNameLengthFixed;
            set => SetField(ref _FileNameLengthFixed, value);
        }

        [DBFieldInt(DBFieldName = "FileFormat", DefaultValue = FILE_FORMAT.Windows)]
        public int FileFormatAsInt
        {
            get => _FileFormatAsInt;
            set => SetField(ref _FileFormatAsInt, value);
        }

        public FILE_FORMAT FileFormat
        {
            get => (FILE_FORMAT)FileFormatAsInt;
            set => FileFormatAsInt = (int)value;
        }

        [DBFieldBLOB()]
        public byte[] FileIcon
        {
            get => _FileIcon;
            set => SetField(ref _FileIcon, value);
        }

        [DBFieldBool()]
        public bool UseOnCopy
        {
            get => _UseOnCopy;
            set => SetField(ref _UseOnCopy, value);
        }

        [DBFieldBool()]
        public bool UseFile
        {
            get => _UseFile;
            set => SetField(ref _UseFile, value);
        }

        [DBFieldBool()]
        public bool UseOnExport
        {
            get => _UseOnExport;
            set => SetField(ref _UseOnExport, value);
        }

        #endregion // Properties mapped onto DB fields

        public NCObjectTypeBase() : base()
        {
        }

        public NCObjectTypeBase(WTDataProvider wtdp = null, long nr = 0) : base(wtdp, nr)
        {
        }

        /// <summary>
        /// Insert a record into corresponding table associated with the entity.
        /// </summary>
        public long DBInsert(bool generateCaptionIfEmpty = false)
        {
            // The insert runs first and the caption is built afterwards from Nr, so a generated
            // caption costs a second write through DBUpdate.
            base.DBInsert();
            // A null caption counts as empty, and nothing is generated unless the caller passes
            // true.
            if (generateCaptionIfEmpty && (Caption ?? "").Length == 0)
            {
                // The caption is message 33 of the NC language set with the number appended; for
                // example, Nr 12 gives that message text followed by 12.
                Caption = WTLanguage.GetInstance("NC").GetMsg(33) + (Nr).ToString();
                DBUpdate();
            }
            // Returns Nr rather than the result of the base insert, so callers get the entity
            // number.
            return Nr;
        }

        public bool HasNCObjectFilesAttached =>
            WTDP.ScalarExists(WTDataProvider.WTDP.GetQuery.S_NCHasObjectsFilesAttached(Nr));

        public void RemoveAttachedNCObjectFiles()
        {
            // Deletes every NCObjectsFiles row linked to this type's Nr through a parameter, and
            // leaves the type record itself in place.
            WTDP.ExecuteNonQuery("DELETE FROM NCObjectsFiles WHERE NCObjectTypeNr=@ObjectTypeNr;",
                new string[] { "@ObjectTypeNr" },
                new object[] { Nr });
        }

        public static int[] GetObjectTypesNrs(INTERNAL_SERVER_TYPE internalServerType)
        {
            // Loads the whole type list from the database on each call and then filters it in
            // memory; the result is an empty array when no type matches.
            var objectTypes = new NCObjectTypesList(WTDataProvider.WTDP);
            objectTypes.Load();
            return objectTypes.Where(oType => oType.InternalServerType == internalServerType).Select(t => t.NrAsInt).ToArray();
        }

        internal static int GetInternalServerType(int ncObjectTypeNr)
        {
            // Reads the column straight from the table by number, without building an entity.
            return WTDataBound.GetWTDataProvider().GetScalar<int>("SELECT InternalServerType FROM NCObjectTypes WHERE Nr=@ncObjectTypeNr",
                new string[] { "@ncObjectTypeNr" }, new object[] { ncObjectTypeNr });
        }

        /// <summary>
        /// Add default paths to DB Table NCMachinesPaths for all of the NCMachines in the base.
        /// Attention! - It changes common state of the database.
        /// </summary>
        public void AddDefaultPathsForAllMachines()
        {
            // Makes one AddDefaultPath call per loaded machine, passing this type's number and its
            // internal server type.
            var machines = new NCMachinesAll(WTDP).LoadData();
            foreach (var ncm in machines)
            { 
                NCMachinePath.AddDefaultPath(ncm.NrAsInt, NrAsInt, InternalServerTypeAsInt);
            }
        }
    }

    public class NCObjectTypesList : WTDataBoundList<NCObjectTypeBase>
    {
        public NCObjectTypesList(WTDataProvider wtdp) : base(wtdp)
        {

        }
        /// <summary>
        /// Caption order is the default sort for this list.
        /// </summary>
        public override void DefaultSort() => SortByCaption();

        /// <summary>
        /// The comparison is ordinal and treats null captions as empty, so null and empty captions
        /// sort first together, and letters compare by character code (for example, 'Z' sorts
        /// before 'a').
        /// </summary>
        private void SortByCaption() => Sort((e1, e2) => String.Compare(e1.Caption ?? "", e2.Caption ?? "", StringComparison.Ordinal));
    }

    public class NCObjectTypesByUser : ForeignEntitiesList<NCObjectTypeBase>
    {
        /// <summary>
        /// The user id is cast to int and becomes ParentId, which the query below filters on.
        /// </summary>
        public NCObjectTypesByUser(WTDataProvider wtdp, long UserId) : base(wtdp, (int)UserId, null)
        {
        }

        /// <summary>
        /// The inner query collects distinct type numbers linked to any role of the user, and the
        /// join then fetches each full row once, even when several roles grant the same type;
        /// ParentId is written straight into the SQL text.
        /// </summary>
        protected override string GetQuery() =>
            $@"
                SELECT {ItemDBMeta.GetFieldsAsString(null, false, false, false, false)} FROM 
                {ItemDBMeta.TableName} INNER JOIN 
                (SELECT DISTINCT {ItemDBMeta.KeyName} AS NCOTNR FROM ({ItemDBMeta.TableName} 
                INNER JOIN NCRoleObjectTypes ON NCRoleObjectTypes.NCObjectTypeNr = NCObjectTypes.Nr) 
                INNER JOIN AppUserRoleLinks ON AppUserRoleLinks.UserRoleId = NCRoleObjectTypes.UserRoleId 
                WHERE AppUserRoleLinks.AppUserId = {ParentId}) AS UNCOT ON {ItemDBMeta.TableName}.{ItemDBMeta.KeyName} = UNCOT.NCOTNR 
                ORDER BY NCObjectTypes.Nr
            ";
    }
}
