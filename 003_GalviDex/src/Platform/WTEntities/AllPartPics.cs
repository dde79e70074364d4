/*
 * Loads every part picture with its owner's number and name, sorted by both names, and finds one
 * by its ID.
 */
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
  public class AllPartPics : WTDataBoundList<PartPicBase>
  {
    public AllPartPics(WTDataProvider wtdp) : base(wtdp) { }

    protected override string GetQuery()
    { return "SELECT PartPics.ID, PartPics.Name1, PartPics.Name2, PartPics.Nr As Nr, Owner.Nr AS OwnerNr, Owner.OName AS OName FROM Owner INNER JOIN PartPics ON Owner.Nr = PartPics.OwnerNr ORDER BY Name1, Name2;"; }

    public PartPicBase GetItemByID(int id)
    {
      // This is a linear scan. The first match wins, and a miss returns null.
      foreach (PartPicBase x in this)
        if (x.ID == id) return x;

      return null;
    }
  }
}
