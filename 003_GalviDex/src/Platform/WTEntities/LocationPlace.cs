using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    [DBTable("LocationPlaces", "ID")]
    [EntityContext(EntityContext.LocationPlace)]
    public class LocationPlace : WTDataBoundWithNumNoAutoKey, IKey
    {
        private long _ID;
        private long _LocationId;
        private int _Dim1;
        private int _Dim2;
        private int _Dim3;
        private string _Name;
        private long _DefTool;
        private long _DefDuploNr;

        /// <summary>
        /// Nr is the same value as ID, so the place number and the key cannot differ.
        /// </summary>
        public long Nr
        {
            get => ID;
            set => ID = value;
        }

        [DBFieldLong()]  // This is 'place ID' and is not auto-incremented in DB (there are no DB auto-increment fields at all)
        public long ID
        {
            get => _ID;
            set => SetField(ref _ID, value);
        }

        /// <summary>
        /// This is a narrowing cast; an ID above int.MaxValue does not keep its value.
        /// </summary>
        public int IDAsInt
        {
            get => (int)ID;
        }

        [DBFieldLong()]
        public long LocationId
        {
            get => _LocationId;
            set => SetField(ref _LocationId, value);
        }

        [DBFieldInt()]
        public int Dim1
        {
            get => _Dim1;
            set => SetField(ref _Dim1, value);
        }

        [DBFieldInt()]
        public int Dim2
        {
            get => _Dim2;
            set => SetField(ref _Dim2, value);
        }

        [DBFieldInt()]
        public int Dim3
        {
            get => _Dim3;
            set => SetField(ref _Dim3, value);
        }

        [DBFieldString()]
        public string Name
        {
            get => _Name;
            set => SetField(ref _Name, value);
        }

        [DBFieldLong()]
        public long DefTool
        {
            get => _DefTool;
            set => SetField(ref _DefTool, value);
        }

        [DBFieldLong()]
        public long DefDuploNr
        {
            get => _DefDuploNr;
            set => SetField(ref _DefDuploNr, value);
        }

        /// <summary>
        /// Cache for the owning Location's lookup. Item2 holds its Dimensions, filled by GetToTuple
        /// keyed on LocationId.
        /// </summary>
        ValueTuple<int?, int, object, object> _LocationTuple = (null, 0, null, null);

        /// <summary>
        /// ctor() 
        /// for automatization
        /// </summary>
        public LocationPlace() : base()
        {

        }

        /// <summary>
        /// ctor()
        /// </summary>
        /// <param name="_wtdp"></param>
        /// <param name="placeId"></param>
        public LocationPlace(WTDataProvider _wtdp = null, long placeId = 0) : base(_wtdp)
        {
            ID = placeId;
        }

        /// <summary>
        /// В Location это поле называется Dimensions.
        /// </summary>
        private int LocationDimensions
        {
            get
            {
                GetToTuple<Location, int, object, object>((int)LocationId, ref _LocationTuple, "Dimensions");
                return _LocationTuple.Item2;
            }
        }

        /// <summary> 
        /// «Тормознутая» Number.
        /// В LocationPlaces по умолчанию не всегда заполняется Dim1, иногда Dim2, иногда Dim3
        /// </summary>
        public int TNum => LocationDimensions == 3 ? Dim3 :
            LocationDimensions == 2 ? Dim2 :
                                      Dim1;

        /// <summary>
        /// Delete current Place (not all LocationPlaces, see methods in LocationPlacesList). 
        /// </summary>
        /// <returns></returns>
        public override int DBDelete()
        {
            // PrevPlace references are cleared before the row is deleted, so no ToolDuplos row
            // still points at the removed place.
            WTDP.ExecuteNonQuery("UPDATE ToolDuplos SET PrevPlace=NULL WHERE PrevPlace=@deletingPlaceId",
                                 new string[] { "@deletingPlaceId" }, new object[] { ID });

            return base.DBDelete();
        }

        public override string ToString() =>
            $"{GetType().Name} instance: Id={ID}, LocationId='{LocationId}', Name={Name}, DefTool={DefTool}, DefDuplo={DefDuploNr}";

        /// <summary>
        /// Check place for an assigned duplo/tool.
        /// </summary>
        /// <returns></returns>
        public bool IsOccupied() => GetOccupyingDuploId().HasValue;

        public static bool IsOccupied(int placeId)
        {
            // Only LocationId is loaded, because the occupancy check needs just that to reach the
            // Location's Dimensions.
            LocationPlace lPlace = (LocationPlace)(new LocationPlace(null, placeId).FillSomeData("LocationId"));

            return lPlace.GetOccupyingDuploId().HasValue;
        }

        /// <summary>
        /// The ID is formatted straight into the SQL text.
        /// </summary>
        protected bool IsUsedInToolDuplos =>
            WTDP.ScalarExists($"SELECT TOP 1 CurPlace FROM ToolDuplos WHERE CurPlace = {ID}");


        /// <summary>
        /// Возвращает первое попавшееся свободное место в Ячейке. Пересекаающиеся места считаются занятыми.
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public static int[] GetFreePlaces(int locationId)
        {
            var placesDT = WTDataProvider.WTDP.FillDataTable(WTDataProvider.WTDP.GetQuery.S_FreeSectionPlaces(),
                new string[] { "@LocationId" },
                new object[] { locationId });

            if (placesDT.Rows.Count == 0)
                return new int[] { }; // If didn't do that, caller would rise System.NullReferenceException

            return null;
        }

        /// <summary>
        /// Если занят возвращает ДюплоИд, если нет - Null
        /// </summary>
        /// <returns></returns>
        public int? GetOccupyingDuploId()
        {
            var placesDT = new DataView(WTDataProvider.WTDP.FillDataTable(
                                            WTDataProvider.WTDP.GetQuery.S_SiblingPlacesWithOccupationInfo(),
                                            new string[] { "@PlaceId" },
                                            new object[] { ID })
                                        );

            // With no sibling rows there is no duplo that could cover this place.
            if (placesDT.Count == 0)
                return null;

            // Dimensions 1 to 3 become index 0 to 2. Index 0 means every row is checked; otherwise
            // only rows whose Dim{n} equals lpwD{n} are checked.
            int DimensionsInd = 0;
            if (LocationDimensions > 0 && LocationDimensions < 4)
                DimensionsInd = LocationDimensions - 1;


            foreach (DataRow drw in placesDT.ToTable().Rows)
            {
                if (DimensionsInd == 0 || Equals(drw[$"Dim{DimensionsInd}"], drw[$"lpwD{DimensionsInd}"]))
                {
                    // If there is a place, we have to check size of the duplo, 

                    if ((GetNeededPlaces(drw.FValue<int>("Id"), drw.FValue<int>("TSize"))).Contains(IDAsInt))
                        return (int)drw["DuploId"];
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the IDs of the places a tool of the given size occupies around the place specified,
        /// or an empty array if the tool exceeds the limits of the Location.
        /// </summary>
        /// <param name="placeId"></param>
        /// <param name="toolSize"></param>
        /// <returns></returns>
        public static int[] GetNeededPlaces(int placeId, int toolSize)
        {
            // Sizes must be positive. Size 1 needs only the place itself and skips the query.
            System.Diagnostics.Trace.Assert(toolSize > 0, $"Invalid tool size is provided: {toolSize}");

            if (toolSize == 1)
                return new int[] { placeId };

            // Returns all places of the Location that holds the given place, sorted by coordinates
            // so that adjacent rows are adjacent places.
            const string query = @"SELECT LocationPlaces.ID,LocationPlaces.Dim1,LocationPlaces.Dim2,LocationPlaces.Dim3,Locations.Dimensions
  FROM (Locations
        INNER JOIN LocationPlaces
                ON LocationPlaces.LocationId = Locations.LocationId)
       INNER JOIN LocationPlaces AS LocationPlacesWhere
               ON Locations.LocationId = LocationPlacesWhere.LocationId
 WHERE LocationPlacesWhere.Id = @PlaceId
 ORDER BY LocationPlaces.Dim1,LocationPlaces.Dim2,LocationPlaces.Dim3;";

            var placesDT = WTDataProvider.WTDP.FillDataTable(query, new string[] { "@PlaceId" }, new object[] { placeId });

            if (placesDT.Rows.Count == 0)
                return new int[] { }; // If didn't do that, caller would rise System.NullReferenceException

            // Same mapping of 1 to 3 onto 0 to 2 as above; any other value disables the same-row
            // check.
            int DimensionsInd = placesDT.Rows[0].Field<int>("Dimensions");
            if (DimensionsInd > 0 && DimensionsInd < 4)
                DimensionsInd = DimensionsInd - 1;
            else
                DimensionsInd = 0;
            // First cannot come up empty here, because rows are returned only when the place
            // exists.
            int selfIndex = placesDT.Rows.IndexOf(placesDT.AsEnumerable().First(dr => dr.Field<int>("ID") == placeId));

            // Offsets run from -half to toolSize-half-1, which is toolSize places in total.
            int half = toolSize.Half();
            // A span running past the first or last row of the Location means the tool does not
            // fit, so an empty array is returned.
            if ((selfIndex - half < 0) || (selfIndex + toolSize - half - 1 >= placesDT.Rows.Count))
                return new int[] { }; // The size of the Tool exceeds the limits of the current Location 

            List<int> _Result = new List<int>();
            for (int j = -half; j < (toolSize - half); j++)
            {
                // Every covered place must share the place's own Dim{n}; crossing into another row
                // returns an empty array, which means "does not fit".
                if (DimensionsInd == 0 || Equals(placesDT.Rows[selfIndex + j][$"Dim{DimensionsInd}"], placesDT.Rows[selfIndex][$"Dim{DimensionsInd}"]))
                    _Result.Add((int)placesDT.Rows[selfIndex + j]["ID"]);
                else
                    return new int[] { };
            }

            return _Result.ToArray();
        }

        /// <summary>
        /// Gets all the Location places for the Location
        /// </summary>
        /// <param name="LocationId"></param>
        /// <returns></returns>
        public static DataTable PlacesForLocation(int LocationId) =>
            WTDataProvider.WTDP.FillDataTable(
            $@" 
                SELECT LocationPlaces.Id, LocationId, Dim1, Dim2, Dim3, Name, DefTool, DefDuploNr, ToolDuplos.ToolNr, ToolDuplos.DuploNr 
                FROM LocationPlaces LEFT JOIN ToolDuplos ON LocationPlaces.Id = ToolDuplos.CurPlace 
                WHERE LocationPlaces.LocationId={LocationId} 
                ORDER BY Dim1 ASC, Dim2 ASC, Dim3 ASC;"
        );

        /// <summary>
        /// Copies Object from the Place with 'srcPlaceId'. 
        /// Then fills in the LocationId (this copyLocationId specified in the method parameter), 
        /// sets the last coordinate next to the maximum one in the Location, and generates a new key for the current instance. 
        /// </summary>
        /// <param name="LocationId"></param>
        /// <param name="srcPlaceId"></param>
        /// <returns></returns>
        public static LocationPlace CreateNew(int LocationId, int srcPlaceId)
        {
            // When the Location's Dimensions is zero, nothing is copied or inserted and null is
            // returned.
            int dim = WTDataProvider.WTDP.GetScalar<int>($"SELECT Dimensions FROM Locations WHERE LocationId = {LocationId}");

            if (dim == 0)
                return null;

            // All fields are copied from the source place. The new key is the last key plus one,
            // because the table has no auto-increment.
            LocationPlace nlp = new LocationPlace(null, srcPlaceId);
            nlp.FillData(true);
            nlp.ID = nlp.GetLastKey() + 1;
            nlp.LocationId = LocationId;

            string query;

            // The maximum is taken only within the row of the last coordinate. Example: dim 2,
            // source Dim1=4, highest Dim2 in that row 7, so the new place becomes (4, 8).
            switch (dim)
            {
                case 1:
                    query = $"SELECT MAX(Dim1) FROM LocationPlaces WHERE LocationId = {LocationId};";
                    break;
                case 2:
                    query = $"SELECT MAX(Dim2) FROM LocationPlaces WHERE LocationId = {LocationId} AND Dim1 = {nlp.Dim1};";
                    break;
                case 3:
                    query = $"SELECT MAX(Dim3) FROM LocationPlaces WHERE LocationId = {LocationId} AND Dim1 = {nlp.Dim1} AND Dim2 = {nlp.Dim2};";
                    break;
                default:
                    query = $"SELECT MAX(Dim{dim}) FROM LocationPlaces WHERE LocationId = {LocationId};";
                    break;
            }

            int newCoordValue = WTDataProvider.WTDP.GetScalar<int>(query) + 1;

            switch (dim)
            {
                case 2:
                    nlp.Dim2 = newCoordValue;
                    break;
                case 3:
                    nlp.Dim3 = newCoordValue;
                    break;
                default:
                    nlp.Dim1 = newCoordValue;
                    break;
            }

            // The insert comes last so the row is stored with the new key and the new coordinate.
            nlp.DBInsert();

            return nlp;
        }
    }
}
