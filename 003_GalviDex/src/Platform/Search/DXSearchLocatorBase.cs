/*
 * Hands out search forms per search context. It creates one through the subclass's GetDxSearch
 * only when no live form is cached for that pair of search and data source contexts. A cached form
 * is reused until it is disposed, and a new one then takes its slot. A newly created form receives
 * the plugin control factories registered for its context, with MatchingPart treated as Part both
 * for the cache key and for the plugins. GetExportType separately maps contexts to export window
 * kinds for subclasses.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using GalviDex.Base;
using GalviDex.Base.UI.Search;
using GalviDex.Platform.Controls.Search;

namespace GalviDex.Platform.Search
{
    public abstract class DXSearchLocatorBase : IDXSearchLocator
    {
        /// <summary>
        /// Keyed by GetSingletoneIndex; 999 is only the starting capacity. Entries are never
        /// removed, only overwritten when a stale form is replaced.
        /// </summary>
        private readonly Dictionary<int, IDXSearch> ActiveDXSearches = new Dictionary<int, IDXSearch>(999);

        /// <summary>
        /// Each context maps to an array of factories, and each factory builds a new group of
        /// controls when invoked, so no control is created here up front. Part and
        /// MatchingPartForTool differ only in IgnoreToolPartsCatalogRight on the catalog filter.
        /// Contexts without an entry, such as Machine, Job, NCFolderByFolder and NCFolderByFile,
        /// get no plugin controls.
        /// </summary>
        private readonly Dictionary<SearchContext, System.Func<Control[]>[]>
            AvailablePluginControlArrays = new Dictionary<SearchContext, System.Func<Control[]>[]>
            {
                { SearchContext.Part,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] { new MatClassSelectionControl() }),
                        new System.Func<Control[]>(() => new Control[] {
                            new SitesFilterControl   { IsUseOrStockVisible = false, IsAllSitesVisible = false },
                            new ActiveToolSelectionControl(),
                            new ActiveListSelectionControl() }),
                        new System.Func<Control[]>(() => new Control[] {
                            new CatalogFilterControl { IgnoreToolPartsCatalogRight = true} })
                    }
                },
                { SearchContext.MatchingPartForTool,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] { new MatClassSelectionControl() }),
                        new System.Func<Control[]>(() => new Control[] {
                            new SitesFilterControl { IsUseOrStockVisible = false, IsAllSitesVisible = false },
                            new ActiveToolSelectionControl(),
                            new ActiveListSelectionControl() }),
                        new System.Func<Control[]>(() => new Control[] {
                            new CatalogFilterControl { IgnoreToolPartsCatalogRight = false} })
                    }
                },
                { SearchContext.Tool,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] {new MatClassSelectionControl()}),
                        new System.Func<Control[]>(() => new Control[] {
                            new ActivePartSelectionControl(),
                            new ActiveListSelectionControl() }),
                    }
                },
                { SearchContext.ToolList,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] {
                            new ActivePartSelectionControl(),
                            new ActiveToolSelectionControl(),
                            new ActiveNCFolderSelectionControl() }),
                    }
                },
                { SearchContext.NCFolder,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] {
                            new ActivePartSelectionControl(),
                            new ActiveToolSelectionControl(),
                            new ActiveListSelectionControl() })
                    }
                },
                { SearchContext.ToolDuplo,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] { new MatClassSelectionControl() }),
                        new System.Func<Control[]>(() => new Control[] {
                            new ActivePartSelectionControl(),
                            new ActiveListSelectionControl() }),
                    }
                },
                { SearchContext.Commission,
                    new[]
                    {
                        new System.Func<Control[]>(() => new Control[] { new ActivePartSelectionControl() }),
                    }
                },

            };

        /// <summary>
        /// Get calls this only on a cache miss, then attaches plugin sources to the result and
        /// caches it.
        /// </summary>
        protected abstract IDXSearch GetDxSearch(EntitySearchContext entitySearchContext);

        /// <summary>
        /// All three part contexts export as Parts. Contexts not listed, such as Machine and
        /// NCFolderByFolder, fall to None.
        /// </summary>
        protected ExportWindowTypes GetExportType(SearchContext searchContext) =>
            searchContext switch
            {
                var vValue when vValue.IsOneOf(SearchContext.Part,
                    SearchContext.MatchingPart,
                    SearchContext.MatchingPartForTool) => ExportWindowTypes.Parts,
                SearchContext.Tool => ExportWindowTypes.Tools,
                SearchContext.ToolList => ExportWindowTypes.Lists,
                SearchContext.NCFolder => ExportWindowTypes.CNCFolders,
                SearchContext.NCFolderByFile => ExportWindowTypes.Files,
                SearchContext.Job => ExportWindowTypes.Jobs,
                SearchContext.ToolDuplo => ExportWindowTypes.Duplos,
                SearchContext.Commission => ExportWindowTypes.Orders,
                _ => ExportWindowTypes.None
            };

        /// <summary>
        /// Packs both contexts into one int key, with the search context in the thousands and the
        /// data source context in the units; for example, enum values 4 and 2 give 4002. Keys stay
        /// distinct only while the data source context value lies from 0 to 999. MatchingPart is
        /// folded into Part here, so the two share one cached form, while MatchingPartForTool keeps
        /// its own.
        /// </summary>
        private int GetSingletoneIndex(SearchContext searchContext, SearchContext searchDataSourceContext)
        {
            var normalizedSearchContext = searchContext.IsOneOf(SearchContext.MatchingPart)
                                            ? SearchContext.Part
                                            : searchContext;

            return (int)normalizedSearchContext * 1000 + (int)searchDataSourceContext;
        }

        /// <summary>
        /// A cached entry is returned only if it is a Form that is neither being nor already
        /// disposed. Otherwise a new search is built and stored under the same key, so a disposed
        /// form is replaced without the caller noticing.
        /// </summary>
        public IDXSearch Get(EntitySearchContext entitySearchContext)
        {
            var dxSearchIndex = GetSingletoneIndex(entitySearchContext.Context, entitySearchContext.DataSourceContext);
            
            if (ActiveDXSearches.TryGetValue(dxSearchIndex, out var search) &&
                search is Form dxSearchForm &&
                !dxSearchForm.Disposing &&
                !dxSearchForm.IsDisposed)
            {
                return search;
            }

            var newDxSearch = GetDxSearch(entitySearchContext);

            // Uses the same folding as the cache key, so MatchingPart gets the Part plugin set.
            var searchContext = entitySearchContext.Context == SearchContext.MatchingPart
                                    ? SearchContext.Part
                                    : entitySearchContext.Context;

            if (AvailablePluginControlArrays.TryGetValue(searchContext, out var pluginControlArray)) { newDxSearch.SetupPluginControlSources(pluginControlArray); }

            ActiveDXSearches[dxSearchIndex] = newDxSearch;

            return newDxSearch;
        }
    }
}
