/*
 * Adapts a PartPic's reference and size floats to IMetafileGeometry. The first class maps set 1,
 * and the subclass overrides every property to map set 2. Z values become horizontal (OriginX,
 * Width) and X values vertical (OriginY, Height). The class keeps no copies: each get and set goes
 * to the parent's property.
 */
using GalviDex.Shared.Misc.x32Compat;

namespace GalviDex.Platform.WTEntities
{
  public class PartPicMetafileGeometry : IMetafileGeometry
  {
    protected readonly PartPic ParentPartPic;

    public PartPicMetafileGeometry(PartPic parentPartPic)
    {
      ParentPartPic = parentPartPic;
    }

    public virtual float OriginX { get => ParentPartPic.Ref1Z; set => ParentPartPic.Ref1Z = value; }
    public virtual float OriginY { get => ParentPartPic.Ref1X; set => ParentPartPic.Ref1X = value; }
    public virtual float Width { get => ParentPartPic.Size1Z; set => ParentPartPic.Size1Z = value; }
    public virtual float Height { get => ParentPartPic.Size1X; set => ParentPartPic.Size1X = value; }
  }

  public class PartPicMetafileGeometry2 : PartPicMetafileGeometry
  {
    public PartPicMetafileGeometry2(PartPic parentPartPic) : base(parentPartPic)
    {
    }

    public override float OriginX { get => ParentPartPic.Ref2Z; set => ParentPartPic.Ref2Z = value; }
    public override float OriginY { get => ParentPartPic.Ref2X; set => ParentPartPic.Ref2X = value; }
    public override float Width { get => ParentPartPic.Size2Z; set => ParentPartPic.Size2Z = value; }
    public override float Height { get => ParentPartPic.Size2X; set => ParentPartPic.Size2X = value; }
  }
}
