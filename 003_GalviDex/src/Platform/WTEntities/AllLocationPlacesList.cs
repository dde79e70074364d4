/*
 * Loads every location place, with all its mapped fields, from the item table, sorted by Dim1,
 * then Dim2, then Dim3.
 */
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    public class AllLocationPlacesList : EntitiesList<LocationPlace>
    {
        public AllLocationPlacesList() : base(null) { }
        protected override string GetQuery() =>
            "SELECT " + ItemDBMeta.GetFieldsAsString(null, false, false, false, false) + " FROM " + ItemTableName + " ORDER BY Dim1, Dim2, Dim3";
    }
}
