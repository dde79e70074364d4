/*
 * Maps rows of NCObjectVerbs, each a number, a name and a description, onto entities whose Nr
 * doubles as an NCVerb value, and provides a list that loads all of them ordered by Nr.
 */
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    [DBTable("NCObjectVerbs", "ID", KeyName = "Nr")]
    public class NCObjectVerb : WTAutoNrEntity
    {
        private string _Name;
        private string _Descript;

        [DBFieldString(DefaultValue = null)]
        public string Name
        {
            get => _Name;
            set => SetField(ref _Name, value);
        }

        [DBFieldString(DefaultValue = null)]
        public string Descript
        {
            get => _Descript;
            set => SetField(ref _Descript, value);
        }

        public NCVerb Verb
        {
            // The row number is the enum value, so a number with no NCVerb member gives an unnamed
            // enum value.
            get => (NCVerb)(int)Nr;
        }

        /// <summary>
        /// ctor() - for EntitiesList
        /// </summary>
        public NCObjectVerb() : base()
        {
        }

        /// <summary>
        /// ctor() -
        /// </summary>
        /// <param name="_wtdp"></param>
        /// <param name="VerbNr"></param>
        public NCObjectVerb(WTDataProvider _wtdp, int VerbNr) : base(_wtdp)
        {
            // Writes the number to the _Nr field directly, so the verb is fixed by its number when
            // it is constructed.
            this._Nr = VerbNr;
        }
    }

    public class NCObjectVerbsAll : EntitiesList<NCObjectVerb>
    {
        public NCObjectVerbsAll(WTDataProvider wtdp) : base(wtdp) { }
        protected override string GetQuery()
        {
            // A fresh item instance supplies the field list for the select.
            WTEntity ETp = GetItemInstance();

            return "SELECT " + ETp.DBMeta.GetFieldsAsString(null, false, false, false, false) +
                " FROM NCObjectVerbs ORDER BY Nr";
        }
    }
}
