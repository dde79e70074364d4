/*
 * Base part-picture entity that holds the two names, with Name1 doubling as the generic Name. Both
 * names start empty. Filling from a data row reads the base fields first, then Name1 and Name2.
 * ConflictsByNames counts other rows that have the same owner and the same names.
 */
using System;
using System.Data;

using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
  [DBTable("PartPics", "ID", KeyName = "ID")]
  [EntityContext(EntityContext.PartPic)]
  public class PartPicBase : FKOwner
  {
    private string _Name1, _Name2;

    [DBFieldString(Copyable = false)]
    public string Name1 { get => _Name1; set => SetField(ref _Name1, value); }

    /// <summary>
    /// Reading or writing Name goes straight to Name1 and its SetField.
    /// </summary>
    public override string Name { get => Name1; set => Name1 = value; }

    [DBFieldString]
    public string Name2 { get => _Name2; set => SetField(ref _Name2, value); }

    public PartPicBase() => InitializeInstance();

    protected PartPicBase(WTDataProvider wtdp = null, int id = 0)
      : base(wtdp, id) => InitializeInstance();

    private void InitializeInstance()
    {
      Name1 = string.Empty;
      Name2 = string.Empty;
    }

    public override void FillDataFromSource(DataRow dr)
    {
      base.FillDataFromSource(dr);
      Name1 = WTDataProvider.GetFieldValue<string>(dr, nameof(Name1));
      Name2 = WTDataProvider.GetFieldValue<string>(dr, nameof(Name2));
    }

    public override string ToString()
    { return $"{base.ToString()}, Name1='{Name1}', Name2='{Name2}', OName='{OName}'"; }

    [Obsolete("Seems unused in WinTool, 2023-04-04")]
    protected override string GetSelectAllQuery()
    { return "SELECT PartPics.ID, PartPics.Name1, PartPics.Name2, PartPics.Nr As Nr, Owner.Nr AS OwnerNr, Owner.OName AS OName FROM Owner INNER JOIN PartPics ON Owner.Nr = PartPics.OwnerNr ORDER BY Name1, Name2;"; }

    /// <summary>
    /// Does the DB contain an object of same OwnerNr, Name1 and Name2 as this, but is not this (same ID)?
    /// </summary>
    public bool ConflictsByNames()
    {
      // The row's own ID is excluded so a saved entity does not conflict with itself. An ID that
      // matches no row is compared against all rows. Names and owner are passed as parameters.
      var n = (int)WTDP.ExecuteScalar($"SELECT COUNT(*) FROM {TableName} WHERE (NOT {KeyName}={ID}) AND Name1=@Name1 AND Name2=@Name2 AND OwnerNr = @OwnerNr",
        new[] { "@Name1", "@Name2", "@OwnerNr" }, new object[] { Name1, Name2, OwnerNr });
      return n > 0;
    }
  }
}
