/*
 * Turns a search context into a function that loads the matching rows as a DataTable. Parameters
 * persist between calls: each call merges the passed key/value pairs into the stored
 * DxSearchParameters and keeps earlier values for keys it does not pass. ResetParameters starts
 * over with a fresh set. The query text is chosen and built at request time, but the database is
 * read only when the returned function runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalviDex.Base;
using GalviDex.Base.UI.Search;
using static GalviDex.Base.WTDataProvider;

namespace GalviDex.Platform.Search
{
    public class DxSearchDataSourceProvider: ISearchDataSourceProvider
    {
        private static readonly Logger log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built once at type initialization, using the application user's id at that moment. These
        /// queries ignore the stored search parameters.
        /// </summary>
        private static readonly Dictionary<SearchContext, string> SimpleSearchQueries = new Dictionary<SearchContext, string>
        {
            { SearchContext.NCFolderByFolder, WTDP.GetQuery.DX_NCFolders(WTTechApplication.appUser.AppUserId, null) },
            { SearchContext.NCFolderByFile, WTDP.GetQuery.DX_FolderFiles(WTTechApplication.appUser.AppUserId) },
            { SearchContext.Job, WTDP.GetQuery.DX_Jobs }
        };

        private DxSearchParameters dxSearchParameters;
        
        public ISearchDataSourceProvider ResetParameters()
        {
            dxSearchParameters = new DxSearchParameters();
            return this;
        }

        public Func<object> GetDataSourceFunc(SearchContext dataSourceContext, params KeyValuePair<string, object>[] parameters)
        {
            // A null or empty parameter list leaves the stored set as it is.
            var paramsChanged = parameters != null && parameters.Length > 0;

            // Keys match exactly and case-sensitively, and with duplicate keys the first one wins.
            // A key present with a null value still counts as found and sets that parameter to
            // null. For example, passing only ToolNr = 7 changes ToolNr and keeps the six other
            // values.
            bool TryFindParameter(string paramKey, out object paramValue)
            {
                var found = parameters.Any(kv => kv.Key == paramKey);
                paramValue = found ? parameters.First(kv => kv.Key == paramKey).Value : null;
                return found;
            }

            dxSearchParameters = paramsChanged
                ? new DxSearchParameters(
                    matClassNr: TryFindParameter("MatClassNr", out var matClassNr) ? matClassNr : dxSearchParameters.MatClassNr,
                    toolNr:     TryFindParameter("ToolNr", out var toolNr) ? toolNr : dxSearchParameters.ToolNr,
                    listNr:     TryFindParameter("ListNr", out var listNr) ? listNr : dxSearchParameters.ListNr,
                    partId:     TryFindParameter("PartId", out var partId) ? partId : dxSearchParameters.PartId,
                    ncFolderNr: TryFindParameter("NCFolderNr", out var ncFolderNr) ? ncFolderNr : dxSearchParameters.NCFolderNr,
                    siteNr:     TryFindParameter("SiteNr", out var siteNr) ? siteNr : dxSearchParameters.SiteNr,
                    ownerNr:    TryFindParameter("OwnerNr", out var ownerNr) ? ownerNr : dxSearchParameters.OwnerNr
                  )
                : dxSearchParameters;

            // Used only for the debug log and the exception message.
            var changedParamsString = paramsChanged
                ? " with parameters: " + string.Join(", ", parameters.Select(kv => $"'{kv.Key}':{kv.Value}"))
                : "";
            
            log.Debug($"Requesting a datasource for {dataSourceContext} with changed parameters: {changedParamsString}");
            log.Debug($"Calculated parameters: {dxSearchParameters}");

            var query = string.Empty;

            // Matching-part queries get an extra filter from a match code criterion with All off
            // and an empty value, wrapped in parentheses; plain Part passes an empty filter.
            if (dataSourceContext.IsOneOf(SearchContext.MatchingPart, SearchContext.MatchingPartForTool))
            {
                var mccDefaults = new MatchCodeCriterion("") {All = false};
                mccDefaults.Set("");
                query = WTDP.GetQuery.DX_Parts(dxSearchParameters, $" ({mccDefaults.FilterString})");
            }
            else
            {
                switch (dataSourceContext)
                {
                    case SearchContext.Part:
                        query = WTDP.GetQuery.DX_Parts(dxSearchParameters, string.Empty);
                        break;
                    case SearchContext.Tool:
                        query = WTDP.GetQuery.DX_Tools(dxSearchParameters);
                        break;
                    case SearchContext.ToolList:
                        query = WTDP.GetQuery.DX_ToolLists(dxSearchParameters);
                        break;
                    case SearchContext.Machine:
                        query = WTDP.GetQuery.DX_Machines(dxSearchParameters);
                        break;
                    case SearchContext.ToolDuplo:
                        query = WTDP.GetQuery.DX_ToolDuplos(dxSearchParameters);
                        break;
                    case SearchContext.Commission:
                        query = WTDP.GetQuery.DX_Commissions(dxSearchParameters);
                        break;
                    case SearchContext.NCFolder:
                        query = WTDP.GetQuery.DX_NCFolders(WTTechApplication.appUser.AppUserId, dxSearchParameters);
                        break;
                    default:
                        // The three fixed queries cover NCFolderByFolder, NCFolderByFile and Job;
                        // any other context throws NotImplementedException.
                        if (!SimpleSearchQueries.TryGetValue(dataSourceContext, out query))
                        {
                            throw new NotImplementedException($"Haven't found search query for {dataSourceContext}{changedParamsString}");
                        }

                        break;
                }
            }

            // The query text is captured, so each invocation of the returned function runs it
            // again against the default data provider.
            return () => WTDataProvider.GetDefaultInstance().FillDataTable(query);
        }
    }
}
