/*
 * Adds tracking switches for each entity kind, each reading and writing the shared AppSettings
 * instance directly. TrackMethod uses the same stored TrackMode integer as the base's TrackMode,
 * cast to TrackMethods instead, so setting one changes the other.
 */
using GalviDex.Shared.Misc.x32Compat;

namespace GalviDex.Platform.WTEntities
{
  public class RevisionControlSettings : RevisionControlSettingsBase
  {
    public bool TrackParts
    {
      get => AppSettings.TrackParts;
      set => AppSettings.TrackParts = value;
    }

    public bool TrackTools
    {
      get => AppSettings.TrackTools;
      set => AppSettings.TrackTools = value;
    }

    public bool TrackToolLists
    {
      get => AppSettings.TrackToolLists;
      set => AppSettings.TrackToolLists = value;
    }

    public bool TrackNCFolder
    {
      get => AppSettings.TrackNCFolder;
      set => AppSettings.TrackNCFolder = value;
    }

    public TrackMethods TrackMethod
    {
      get => (TrackMethods)AppSettings.TrackMode;
      set => AppSettings.TrackMode = (int)value;
    }
  }
}
