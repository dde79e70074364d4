/*
 * Base class for entities whose revision history sits in a separate table. Subclasses name that
 * table and its link column, and the link value defaults to the entity's key. Each read of RCState
 * takes the state from the newest revision row and caches it. RevisionStateChanged is raised when
 * that state differs from the cached one. State names come from the RCStates lookup, and helpers
 * read the highest revision number and turn RC info tables into dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
  using static StringExtensions;

  public abstract class RevisionedEntity : WTEntity, IRevisioned, IRevisionedEntity
  {
    public abstract string RevisionEntityName { get; }

    public abstract string RevisionEntityDescription { get;  }

    public abstract RevisionBase GetRevisionInstance(WTDataProvider wtdp, int nr);

    public abstract string RevisionsTableName { get; }

    public abstract string RevisionEntityFieldName { get; }

    protected const RevisionStates InitialRCState = RevisionStates.Edit;

    private RevisionStates _RCState = RevisionStates.Edit;

    protected RevisionedEntity() : base(null, 0) { }

    protected RevisionedEntity(WTDataProvider _wtdp = null, long _activeNr = 0) : base(_wtdp, _activeNr) { }

    public virtual object RevisionEntityFieldValue => GetKeyValue();

    public string DisplayedName => RevisionEntityName;

    /// <summary>
    /// Takes ChangeToState from the row with the highest Revision. With no revision rows, or a null
    /// state, it reports Edit.
    /// </summary>
    public RevisionStates GetLastRevisionState()
    { return WTDP.GetScalar<int?>(
      $"SELECT TOP 1 ChangeToState AS State FROM {RevisionsTableName} WHERE {RevisionEntityFieldName}={RevisionEntityFieldValue} ORDER BY Revision DESC;", default)
           is int state ? (RevisionStates)state : RevisionStates.Edit; }

    /// <summary>
    /// An unknown state gives an empty name rather than throwing.
    /// </summary>
    protected string GetRevisionStateName(RevisionStates revisionState)
        => RCStates.RCStateNames.TryGetValue((int)revisionState, out var rcStateName) ? rcStateName : string.Empty;

    public string GetLastRevisionStateName()
      => GetRevisionStateName(GetLastRevisionState());

    /// <summary>
    /// Gives the state name's first character in upper case. For example, a name "abc" gives "A",
    /// and an empty name gives an empty string.
    /// </summary>
    public string GetLastRevisionStateAbbreviation()
      => GetRevisionStateName(GetLastRevisionState()) is string s && !string.IsNullOrEmpty(s) ? s.Left(1).ToUpperInvariant() : string.Empty;

    public string RCStateName => GetLastRevisionStateName();

    private static readonly Lazy<Dictionary<int, string>> LazyRCStateNames = new(() => new RCStates().LoadData().ToDictionary(state => state.ID, state => state.Name));

    /// <summary>
    /// Every read queries the database and may raise RevisionStateChanged before it returns.
    /// </summary>
    public RevisionStates RCState { get { RefreshRCState(); return _RCState; } }

    public bool RefreshRCState()
    {
      var tmp = GetLastRevisionState();
      // The event is raised only on a real change, and the method reports whether one happened.
      // The cached field starts at Edit, so a first read of Edit raises nothing.
      if (_RCState != tmp)
      {
        _RCState = tmp;
        OnRevisionStateChanged(tmp);
        return true;
      }
      return false;
    }

    public bool RequiresRCWarning => RCState.IsOneOf(RevisionStates.Lock, RevisionStates.Archive);
    public virtual bool IsRCTracked => false;

    public event EventHandler<bool> IsRCTrackedChanged;

    protected void OnIsRCTrackedChanged(bool newIsRCTracked)
    {
      IsRCTrackedChanged?.Invoke(this, newIsRCTracked);
    }

    public event EventHandler<RevisionStates> RevisionStateChanged;

    private void OnRevisionStateChanged(RevisionStates newRevisionState)
    {
      RevisionStateChanged?.Invoke(this, newRevisionState);
    }

    public abstract bool HasCascaded();
    public abstract DbCommand GetCascadedCommand();

    /// <summary>
    /// Relies on the enum's numeric order: any state below Lock allows editing.
    /// </summary>
    public static bool EnabledByRevision(RevisionStates rcState)
    { return rcState < RevisionStates.Lock; }

    private string MaxRevisionQuery =>
      $"SELECT Max(Revision) AS MaxRevision FROM {RevisionsTableName} WHERE {RevisionEntityFieldName}={RevisionEntityFieldValue} GROUP BY {RevisionEntityFieldName};";

    /// <summary>
    /// If the scalar comes back null, for example when the grouped query finds no revision rows, 1
    /// is used.
    /// </summary>
    public int GetMaxRevision() =>
        Convert.ToInt32(WTDP.ExecuteScalar(MaxRevisionQuery) ?? 1);

    /// <summary>
    /// Keys come from the Nr column, and a duplicate Nr makes ToDictionary throw. Nullable columns
    /// keep their nulls in the tuple.
    /// </summary>
    protected static Dictionary<int, (short? RCState, short? Version, string RCStateName)> GetTuplesFromRCInfoDataTable(DataTable dt)
      => dt.AsEnumerable().ToDictionary(dr => dr.Field<int>("Nr"), dr => (dr.Field<short?>("RCState"), dr.Field<short?>("Version"), dr.Field<string>("RCStateName")));
  }
}
