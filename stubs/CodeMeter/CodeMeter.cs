// Stand-in for the CodeMeter runtime API, a licence server. It always refuses: no box is reachable
// from this machine, so every access returns no handle and no box.
using System;
using System.Threading;

namespace CodeMeter
{
    public enum CmAccessOption : uint
    {
        CM_ACCESS_LOCAL = 0x0000,
        CM_ACCESS_LAN = 0x0001,
        CM_ACCESS_LOCAL_LAN = 0x0002,
    }

    public enum CmGetBoxesOption : uint
    {
        CM_GETBOXES_ALLPORTS = 0x0000,
    }

    [Flags]
    public enum CmCheckEventsOption : uint
    {
        CM_CE_BOXREMOVED = 0x0001,
        CM_CE_BOXREPLACED = 0x0002,
        CM_CE_BOXADDED = 0x0004,
        CM_CE_NETWORKLOST = 0x0008,
        CM_CE_NETWORKREPLACED = 0x0010,
        CM_CE_ENTRYMODIFIED = 0x0020,
        CM_CE_SERVER_TERMINATED = 0x0040,
        CM_CE_BOXENABLED = 0x0080,
        CM_CE_BOXDISABLED = 0x0100,
        CM_CE_BOXFRIENDLYNAMEMODIFIED = 0x0200,
    }

    public class CmAccess2
    {
        public uint FirmCode { get; set; }
    }

    public class HCMSysEntry
    {
    }

    public class CmBoxInfo
    {
        public byte MajorVersion { get; set; }
        public byte MinorVersion { get; set; }
        public ushort BoxMask { get; set; }
        public uint SerialNumber { get; set; }
        public ulong BoxKeyId { get; set; }
        public ulong UserKeyId { get; set; }
    }

    public class Api
    {
        /// <summary>No box with the firm code is reachable: no handle.</summary>
        public HCMSysEntry CmAccess2(CmAccessOption option, CmAccess2 access) => null;

        public bool CmRelease(HCMSysEntry handle) => handle != null;

        public Version CmGetVersion(HCMSysEntry handle) => null;

        public CmBoxInfo[] CmGetBoxes(HCMSysEntry handle, CmGetBoxesOption option) => new CmBoxInfo[0];

        /// <summary>Waits for a box event; none ever comes, so the calling thread sleeps.</summary>
        public CmCheckEventsOption CmCheckEvents(CmCheckEventsOption events)
        {
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
