/*
 * Revision-control settings backed by the AppSettings and TempSettings singletons.
 */
using GalviDex.Base;
using GalviDex.Shared.Misc.x32Compat;

namespace GalviDex.Platform.WTEntities
{
  public class RevisionControlSettingsBase : IRCSettings
  {
    protected readonly AppSettings AppSettings = AppSettings.GetInstance();
    protected readonly TempSettings TS = TempSettings.GetInstance();

    public bool RunAdditionalRCProceduresAllowed { get; set; } = true;

    public TrackModes TrackMode
    {
      // A stored None reads as ISO, while the setter saves any value as given. So after setting
      // None, the getter returns ISO.
      get { var x = (TrackModes)AppSettings.TrackMode; return x == TrackModes.None ? TrackModes.ISO : x; }
      set => AppSettings.TrackMode = (int)value;
    }

    public bool RCCommentMandatory
    {
      get => AppSettings.RCCommentMandatory;
      set => AppSettings.RCCommentMandatory = value;
    }

    /// <summary>
    /// Returns true only in FDA mode, judged after the None-to-ISO mapping.
    /// </summary>
    public bool IsWindowsAuthorizationRequired() => TrackMode == TrackModes.FDA;

    public bool IsEvaluationMethod() => false;

    public static RevisionControlSettingsBase LoadRCSettings(RevisionControlSettingsBase rcsb)
    {
      return rcsb;
    }
  }
}
