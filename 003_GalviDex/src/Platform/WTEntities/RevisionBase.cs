/*
 * Describes one revision record: number, date, both user names, signature, reason, from and to
 * states, and tracking mode. The states and the mode are stored as ints under their database
 * column names. Enum properties wrap them and cast both ways, so the int and enum views always
 * agree. FillValuesFromEntity is an empty hook that subclasses may override to copy data from the
 * tracked entity.
 */
using System;
using System.Data.Common;

using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
  using static WTDataBound;

  /// <summary>
  /// This class is always used in its derived class.
  /// </summary>
  [EntityContext(EntityContext.Revision)]
  public class RevisionBase : WTEntity
  {
    private int _Revision;
    private DateTime _ChangeDate;
    private string _WinToolUser, _WindowsUser;
    private string _Signed, _ChangeReason;
    private int _IntChangeFromState;
    private int _IntChangeToState;
    private int _IntMode;

    /// <summary>
    /// The key is a long kept in the base's _Nr. The database assigns it as an autonumber, and it
    /// is not copied with the entity.
    /// </summary>
    [DBFieldLong(Copyable = false, Autonumber = true)]
    public long ID { get => _Nr; set => SetField(ref _Nr, value); }

    [DBFieldInt]
    public int Revision { get => _Revision; set => SetField(ref _Revision, value); }

    [DBFieldDateTime]
    public DateTime ChangeDate { get => _ChangeDate; set => SetField(ref _ChangeDate, value); }

    [DBFieldString]
    public string WinToolUser { get => _WinToolUser; set => SetField(ref _WinToolUser, value); }

    [DBFieldString]
    public string WindowsUser { get => _WindowsUser; set => SetField(ref _WindowsUser, value); }

    [DBFieldString]
    public string Signed { get => _Signed; set => SetField(ref _Signed, value); }

    [DBFieldString]
    public string ChangeReason { get => _ChangeReason; set => SetField(ref _ChangeReason, value); }

    /// <summary>
    /// Stored in column ChangeFromState with default 1. Casting to RevisionStates never throws,
    /// even for ints outside the enum.
    /// </summary>
    [DBFieldInt(DBFieldName = "ChangeFromState", DefaultValue = 1)]
    public int IntChangeFromState { get => _IntChangeFromState; set => SetField(ref _IntChangeFromState, value); }

    public RevisionStates ChangeFromState { get => (RevisionStates)IntChangeFromState; set => IntChangeFromState = (int)value; }

    [DBFieldInt(DBFieldName = "ChangeToState", DefaultValue = 1)]
    public int IntChangeToState { get => _IntChangeToState; set => SetField(ref _IntChangeToState, value); }

    public RevisionStates ChangeToState { get => (RevisionStates)IntChangeToState; set => IntChangeToState = (int)value; }

    [DBFieldInt(DBFieldName = "Mode", DefaultValue = 1)]
    public int IntMode { get => _IntMode; set => SetField(ref _IntMode, value); }

    public TrackModes Mode { get => (TrackModes)IntMode; set => IntMode = (int)value; }

    protected RevisionBase() : base(null, 0) { }

    protected RevisionBase(WTDataProvider wtdp = null, int nr = 0) : base(wtdp, nr) { }

    public virtual void FillValuesFromEntity(WTDataBound entity) { }
  }
}
