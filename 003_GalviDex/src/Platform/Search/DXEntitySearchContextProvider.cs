/*
 * Holds one fixed search description per entity kind and hands it out by SearchContext. Each
 * description carries a key field name, a data source provider, a report tree location, an
 * optional value mapper, and the contexts used for searching and as fallback. The table is built
 * once in a static initializer and shared by every caller through Instance. Contexts that are not
 * in the table are rejected with an exception instead of getting a default description.
 */
using System.Collections.Generic;
using GalviDex.Base;
using GalviDex.Base.UI.Search;
using GalviDex.Shared;
using GalviDex.Platform.WTEntities.Commission;

namespace GalviDex.Platform.Search
{
    /// <summary>
    /// Entries differ mainly in key field name and report tree location. The three part contexts
    /// key on "PartId", Job and ToolDuplo key on "Id", and the rest key on "Nr"; Machine passes an
    /// empty report tree location. MatchingPart and MatchingPartForTool both search in Part with
    /// MatchingPart as fallback, while most other entries use DEFAULT for both.
    /// </summary>
    public class DXEntitySearchContextProvider : IEntitySearchContextProvider
    {
        /// <summary>
        /// Shared instance used by callers; because the table is static, every instance would
        /// return the same entries anyway.
        /// </summary>
        public static DXEntitySearchContextProvider Instance = new DXEntitySearchContextProvider();
        /// <summary>
        /// The private constructor leaves Instance as the way to reach this provider.
        /// </summary>
        private DXEntitySearchContextProvider() {}

        /// <summary>
        /// Built once when the type is first used. Each entry holds its own
        /// DxSearchDataSourceProvider, so the parameters that provider stores carry over between
        /// all searches using that entry but are not shared between entries. In the NCFolderByFile
        /// and Commission entries, two unnamed arguments follow reportTreeLocation and fill the
        /// next constructor parameters in order: "NCFoldersObjectsFilesNr" then null, and null then
        /// CommissionsToActionsValueMapper.Instance. Job passes "G" for PrepDate and EndDate.
        /// ToolDuplo passes the percent format "{0:p0}" for ToolLife and WarningThreshold, so a
        /// value of 0.85 would read as 85 percent with no decimals.
        /// </summary>
        private static readonly Dictionary<SearchContext, EntitySearchContext> AvailableSearchContexts
            = new Dictionary<SearchContext, EntitySearchContext>
            {
                { SearchContext.Part,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.Part,
                        wtKeyFieldName: "PartId",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.Parts,
                        valueMapper: null,
                        searchContext: SearchContext.DEFAULT,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.MatchingPart,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.MatchingPart,
                        wtKeyFieldName: "PartId",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.Parts,
                        valueMapper: null,
                        searchContext: SearchContext.Part,
                        fallBackSearchContext: SearchContext.MatchingPart)
                },
                { SearchContext.MatchingPartForTool,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.MatchingPartForTool,
                        wtKeyFieldName: "PartId",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.Parts,
                        valueMapper: null,
                        searchContext: SearchContext.Part,
                        fallBackSearchContext: SearchContext.MatchingPart)
                },
                { SearchContext.Tool,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.Tool,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.Tools,
                        valueMapper: null,
                        searchContext: SearchContext.DEFAULT,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.ToolList,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.ToolList,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.ToolLists,
                        valueMapper: null,
                        searchContext: SearchContext.DEFAULT,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.Machine,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.Machine,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: string.Empty,
                        valueMapper: null,
                        searchContext: SearchContext.NONE,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.NCFolder,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.NCFolder,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.NCFolderList,
                        valueMapper: null,
                        searchContext: SearchContext.DEFAULT,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.NCFolderByFolder,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.NCFolderByFolder,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.NCFolderList,
                        valueMapper: null,
                        searchContext: SearchContext.NONE,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.NCFolderByFile,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.NCFolderByFile,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.NCFileList,
                        "NCFoldersObjectsFilesNr",
                        null,
                        searchContext: SearchContext.NCFolder,
                        fallBackSearchContext: SearchContext.DEFAULT)
                },
                { SearchContext.Job,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.Job,
                        wtKeyFieldName: "Id",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.PCSJobs,
                        valueMapper: null,
                        searchContext: SearchContext.DEFAULT,
                        fallBackSearchContext: SearchContext.DEFAULT,
                        columnFormats: new[] {
                            new CustomColumnFormat("PrepDate","G"),
                            new CustomColumnFormat("EndDate","G")
                        })
                },
                { SearchContext.ToolDuplo,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.ToolDuplo,
                        wtKeyFieldName: "Id",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.PCSDuplos,
                        valueMapper: null,
                        searchContext: SearchContext.DEFAULT,
                        fallBackSearchContext: SearchContext.DEFAULT,
                        columnFormats: new[] {
                            new CustomColumnFormat("ToolLife","{0:p0}"),
                            new CustomColumnFormat("WarningThreshold","{0:p0}")
                        })
                },
                { SearchContext.Commission,
                    new EntitySearchContext(
                        requestSearchContext: SearchContext.Commission,
                        wtKeyFieldName: "Nr",
                        searchDataSourceProvider: new DxSearchDataSourceProvider(),
                        reportTreeLocation: ReportTreeLocations.Commissions,
                        null,
                        CommissionsToActionsValueMapper.Instance,
                        searchContext: SearchContext.NONE,
                        fallBackSearchContext: SearchContext.DEFAULT)
                }
            };

        /// <summary>
        /// Hands out the stored entry rather than building a new one, so repeated requests for one
        /// context share the same data source provider. Only the twelve listed contexts succeed.
        /// Any other value, including DEFAULT and NONE, throws WTWrongArgumentsException with the
        /// context named in the message.
        /// </summary>
        public EntitySearchContext GetEntitySearchContext(SearchContext context)
        {
            if (AvailableSearchContexts.TryGetValue(context, out var searchContext)) { return searchContext; }

            throw new WTWrongArgumentsException(
                $"Error! {nameof(DXEntitySearchContextProvider)}: {nameof(EntitySearchContext)} for {context} is not found"
                );
        }
    }
}
