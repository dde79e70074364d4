/*
 * Maps one row of the ToolList table onto properties for WTDataBound, which builds the SQL from
 * the attributes: each [DBField...] property is a column of its lowercased name, and Nr is the
 * key. Setting a property only changes the object; FillData loads the row of Nr, and DBInsert,
 * DBUpdate or DBUpdateOrInsert write every field back, the key included.
 */
using System;
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    /// <summary>
    /// A tool of a tool list (table ToolList): its place, T number, revolver, offsets and time.
    /// </summary>
    [DBTable("ToolList", "Nr")]
    public class ToolListToolExt : WTDataBound
    {
        /// <summary>
        /// Backs the key; Nr is also a DBField, so it appears in the INSERT column list and in the
        /// UPDATE's SET as well as in its WHERE.
        /// </summary>
        private int _Nr;
        private int _ToolListNr;
        private int _ToolNr;
        private int _T;
        private int _Revolver;
        private int _Pos;
        private int _D;
        private int _D2;
        private int _D3;
        private int _H;
        private int _H2;
        private int _H3;
        private int _Station;
        private int _Orientation;
        private TimeSpan _OperatingTime;
        private string _Rem;
        private string _How;

        /// <summary>
        /// Nr 0 marks a new row: DBInsert replaces it with the largest Nr plus one, e.g. 42 when
        /// the table's largest is 41.
        /// </summary>
        [DBFieldInt()]
        public int Nr
        {
            get => _Nr;
            set => SetField(ref _Nr, value);
        }

        [DBFieldInt()]
        public int ToolListNr
        {
            get => _ToolListNr;
            set => SetField(ref _ToolListNr, value);
        }

        [DBFieldInt()]
        public int ToolNr
        {
            get => _ToolNr;
            set => SetField(ref _ToolNr, value);
        }

        [DBFieldInt()]
        public int T
        {
            get => _T;
            set => SetField(ref _T, value);
        }

        [DBFieldInt()]
        public int Revolver
        {
            get => _Revolver;
            set => SetField(ref _Revolver, value);
        }

        [DBFieldInt()]
        public int Pos
        {
            get => _Pos;
            set => SetField(ref _Pos, value);
        }

        [DBFieldInt()]
        public int D
        {
            get => _D;
            set => SetField(ref _D, value);
        }

        [DBFieldInt()]
        public int D2
        {
            get => _D2;
            set => SetField(ref _D2, value);
        }

        [DBFieldInt()]
        public int D3
        {
            get => _D3;
            set => SetField(ref _D3, value);
        }

        [DBFieldInt()]
        public int H
        {
            get => _H;
            set => SetField(ref _H, value);
        }

        [DBFieldInt()]
        public int H2
        {
            get => _H2;
            set => SetField(ref _H2, value);
        }

        [DBFieldInt()]
        public int H3
        {
            get => _H3;
            set => SetField(ref _H3, value);
        }

        [DBFieldInt()]
        public int Station
        {
            get => _Station;
            set => SetField(ref _Station, value);
        }

        [DBFieldInt()]
        public int Orientation
        {
            get => _Orientation;
            set => SetField(ref _Orientation, value);
        }

        /// <summary>
        /// Sent to the database as a TimeSpan parameter; FillData passes a column value of another
        /// type through Convert.ChangeType.
        /// </summary>
        [DBFieldTimeSpan()]
        public TimeSpan OperatingTime
        {
            get => _OperatingTime;
            set => SetField(ref _OperatingTime, value);
        }

        /// <summary>
        /// A null string is sent as NULL, and a NULL column read by FillData becomes null again.
        /// </summary>
        [DBFieldString()]
        public string Rem
        {
            get => _Rem;
            set => SetField(ref _Rem, value);
        }

        [DBFieldString()]
        public string How
        {
            get => _How;
            set => SetField(ref _How, value);
        }

        /// <summary>
        /// The long key is cast to int for Nr; with the default 0 the object stands for a row still
        /// to be inserted.
        /// </summary>
        public ToolListToolExt(WTDataProvider wtdp = null, long nr = 0) : base(wtdp)
        {
            Nr = (int)nr;
        }
    }
}
