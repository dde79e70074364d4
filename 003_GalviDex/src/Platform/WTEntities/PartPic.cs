/*
 * Holds a part picture's change date, four image blobs, DXF path and two sets of reference and
 * size floats, which back two metafile geometries. Loading from a data row first fills the names
 * through the base class, then calls FillCommonFields, which rounds each float to five decimals.
 * Catalog replacement reuses that step and sets only the names besides it. Key creation and saving
 * both stamp MDate with the current time. Helper queries check for stored images, list the parts
 * that reference this picture and read the revision state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

using GalviDex.Base;
using GalviDex.Platform.WTEntities.EntityInterfaces;
using GalviDex.Shared.Misc.x32Compat;

namespace GalviDex.Platform.WTEntities
{
  [DBTable("PartPics", "ID", KeyName = "ID")]
  public class PartPic : PartPicBase, IUpdatableFromCat, IHasBLOBMember, ITempSettingBound, IRevisionedEntity, IPartPicGraphics
  {
    private string _DXFFullFileName;
    private DateTime? _MDate = null;
    private byte[] _PicDetail = null;
    private byte[] _PicDraft1 = null;
    private byte[] _PicDraft2 = null;
    private byte[] _PartShape = null;

    /// <summary>
    /// This is the first geometry set. Ref1 is the origin and Size1 the extent, each given as an X
    /// and a Z value. PartPicMetafileGeometry maps Z to horizontal and X to vertical.
    /// </summary>
    private float _Ref1X;
    private float _Ref1Z;
    private float _Size1X;
    private float _Size1Z;
    /// <summary>
    /// The second set is read the same way by PartPicMetafileGeometry2.
    /// </summary>
    private float _Ref2X;
    private float _Ref2Z;
    private float _Size2X;
    private float _Size2Z;
    private float _RefLength1;
    private float _RefLength2;

    [DBFieldString(Copyable = false)]
    public string DXFFullFileName { get => _DXFFullFileName; set => SetField(ref _DXFFullFileName, value); }

    [DBFieldDateTime(DefaultValue = null)]
    public DateTime? MDate { get => _MDate; set => SetField(ref _MDate, value); }

    [DBFieldBLOB]
    public byte[] PicDetail { get => _PicDetail; set => SetField(ref _PicDetail, value); }

    [DBFieldBLOB]
    public byte[] PicDraft1 { get => _PicDraft1; set => SetField(ref _PicDraft1, value); }

    [DBFieldBLOB]
    public byte[] PicDraft2 { get => _PicDraft2; set => SetField(ref _PicDraft2, value); }

    /// <summary>
    /// the part shape
    /// </summary>
    [DBFieldBLOB]
    public byte[] PartShape { get => _PartShape; set => SetField(ref _PartShape, value); }

    [DBFieldFloat]
    public float Ref1X { get => _Ref1X; set => SetField(ref _Ref1X, value); }

    [DBFieldFloat]
    public float Ref1Z { get => _Ref1Z; set => SetField(ref _Ref1Z, value); }

    [DBFieldFloat]
    public float Size1X { get => _Size1X; set => SetField(ref _Size1X, value); }

    [DBFieldFloat]
    public float Size1Z { get => _Size1Z; set => SetField(ref _Size1Z, value); }

    [DBFieldFloat]
    public float Ref2X { get => _Ref2X; set => SetField(ref _Ref2X, value); }

    [DBFieldFloat]
    public float Ref2Z { get => _Ref2Z; set => SetField(ref _Ref2Z, value); }

    [DBFieldFloat]
    public float Size2X { get => _Size2X; set => SetField(ref _Size2X, value); }

    [DBFieldFloat]
    public float Size2Z { get => _Size2Z; set => SetField(ref _Size2Z, value); }

    [DBFieldFloat]
    public float RefLength1 { get => _RefLength1; set => SetField(ref _RefLength1, value); }

    [DBFieldFloat]
    public float RefLength2 { get => _RefLength2; set => SetField(ref _RefLength2, value); }

    private IMetafileGeometry _MetafileGeometry1 = null;
    private IMetafileGeometry _MetafileGeometry2 = null;

    /// <summary>
    /// Each geometry is created on first read and then cached. It reads and writes this instance's
    /// Ref and Size properties, so every change still goes through SetField here.
    /// </summary>
    public IMetafileGeometry MetafileGeometry1 => _MetafileGeometry1 ?? (_MetafileGeometry1 = new PartPicMetafileGeometry(this));
    public IMetafileGeometry MetafileGeometry2 => _MetafileGeometry2 ?? (_MetafileGeometry2 = new PartPicMetafileGeometry2(this));

    #region CTORs, Init'ers
    public PartPic() { }

    public PartPic(WTDataProvider wtdp = null, int id = 0) : base(wtdp, id) { }
    #endregion

    protected override int NewNameLangId => 10000;

    public override string ToString()
    { return $"{base.ToString()}, MDate={MDate}'"; }

    /// <summary>
    /// PartShape export always goes to the export folder as Name1 plus "-Shape.dxf". Other views
    /// prefer a stored DXFFullFileName and fall back to Name1 plus ".dxf". Example: Name1 "A7" with
    /// no stored path gives A7.dxf in the export folder.
    /// </summary>
    public string GetDXFExportDefaultFilename(DXFViewConfig dvc) =>
      (dvc == DXFViewConfig.PartShape) ? Path.Combine(WTDataPaths.Export, Name1) + "-Shape.dxf"
      : (!String.IsNullOrEmpty(DXFFullFileName)) ? DXFFullFileName : Path.Combine(WTDataPaths.Export, Name1) + ".dxf";

    public override void SetNewKeys(short? masterOwnerNr)
    {
      base.SetNewKeys(masterOwnerNr);
      // This runs after the base has set the keys, and it gives the entity a change date of now.
      MDate = DateTime.Now;
    }

    public override void FillDataFromSource(DataRow dr)
    {
      base.FillDataFromSource(dr);
      // This must follow the base call, which has already read Name1 and Name2. OName is then
      // copied from owner.
      FillCommonFields(dr);
      OName = owner.OName;
    }

    #region IUpdatableFromCat

    public WTDataBound GetWTDataBoundInstance(WTDataProvider wtdp, int keyvalue) => new PartPic(WTDP, keyvalue);

    public void FillDataFromCatalog(DataRow dr) => FillDataFromSource(dr);

    /// <summary>
    /// Replaces the names and all common fields but leaves the ID and owner keys as they are,
    /// unlike FillDataFromCatalog, which runs the full fill.
    /// </summary>
    public void ReplaceDataFromCatalog(DataRow dr)
    {
      Name1 = WTDataProvider.GetFieldValue<string>(dr, nameof(Name1));
      Name2 = WTDataProvider.GetFieldValue<string>(dr, nameof(Name2));
      FillCommonFields(dr);
    }

    private void FillCommonFields(DataRow dr)
    {
      DXFFullFileName = WTDataProvider.GetFieldValue<string>(dr, nameof(DXFFullFileName));
      MDate = WTDataProvider.GetFieldValue<DateTime>(dr, nameof(MDate));
      PicDetail = WTDataProvider.GetFieldValue<byte[]>(dr, nameof(PicDetail));
      PicDraft1 = WTDataProvider.GetFieldValue<byte[]>(dr, nameof(PicDraft1));
      PicDraft2 = WTDataProvider.GetFieldValue<byte[]>(dr, nameof(PicDraft2));
      PartShape = WTDataProvider.GetFieldValue<byte[]>(dr, nameof(PartShape));
      // Each float is widened to double, rounded to five decimals and narrowed back. For example,
      // 12.3456789 is stored as about 12.34568, within float precision.
      Ref1X = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Ref1X)), 5));
      Ref1Z = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Ref1Z)), 5));
      RefLength1 = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(RefLength1)), 5));
      RefLength2 = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(RefLength2)), 5));
      Size1X = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Size1X)), 5));
      Size1Z = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Size1Z)), 5));
      Ref2X = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Ref2X)), 5));
      Ref2Z = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Ref2Z)), 5));
      Size2X = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Size2X)), 5));
      Size2Z = Convert.ToSingle(Math.Round(WTDataProvider.GetFieldValue<float>(dr, nameof(Size2Z)), 5));
    }
    #endregion
    /// <summary>
    /// Updates the MDate for PartPics of OwnerNr
    /// </summary>
    /// <returns>number of rows affected</returns>
    public static int UpdateMDateForOwnerPartPics(DateTime? mDate, int ownerNr)
    {
      // Sets the same date on every picture row of that owner in one parameterized statement and
      // returns the affected row count.
      const string SQLcmd = "UPDATE PartPics SET MDate=@MDate WHERE OwnerNr=@OwnerNr;";
      return WTDataProvider.GetDefaultInstance().ExecuteNonQuery(WTDataBound.GetWTDataProvider()
                             .GetCommand(SQLcmd, new[] { "@MDate", "@OwnerNr" },
                             new object[] { mDate, ownerNr }));
    }

    public override int DBUpdate()
    {
      // MDate is stamped before the base update so the new date is written in the same save.
      MDate = DateTime.Now;
      return base.DBUpdate();
    }

    /// <summary>
    /// Returns true unless a row with this ID has a null PartShape. An ID that matches no row also
    /// yields true.
    /// </summary>
    public bool HasUserShape() => !WTDP.ScalarExists("SELECT TOP 1 ID FROM PartPics WHERE ID = " + ID + " AND PartShape IS NULL");

    /// <summary>
    /// Makes the same check against PicDetail.
    /// </summary>
    public bool HasPartPic() => !WTDP.ScalarExists("SELECT TOP 1 ID FROM PartPics WHERE ID = " + ID + " AND PicDetail IS NULL");

    public static IEnumerable<int> UsedInParts(int? partPicId)
    {
      // A null ID returns an empty list without touching the database.
      if (partPicId is null)
        return new List<int>();

      // The table is filled at once, and Select then projects each row's ID as the result is
      // enumerated.
      return WTDataProvider.GetDefaultInstance().FillDataTable($"SELECT ID FROM Parts WHERE PartPicID={partPicId}")
        .AsEnumerable().Select(dr => dr.Field<int>("ID"));
    }

    public string SettingName() => "ActivePartPicID";

    /// <summary>
    /// Request the state from the database
    /// </summary>
    public RevisionStates RCState => WTDP.GetScalar<int?>(WTDataProvider.WTDP.GetQuery.PartPicRcState(ID), default) is int state ? (RevisionStates)state : RevisionStates.Edit;

    public event EventHandler<RevisionStates> RevisionStateChanged;

    /// <summary>
    /// Part pictures always report that they are tracked by revision control.
    /// </summary>
    public bool IsRCTracked => true;

    public event EventHandler<bool> IsRCTrackedChanged;

    private static readonly Logger log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}
