/*
 * Runs one selection through a search form in simple-selection mode and passes the chosen value to
 * the caller's handler. The form comes from the shared locator and may be reused, so this selector
 * detaches and reattaches its handlers before use and drops them after the first value arrives.
 * Cancel is relayed through SearchFormCancelled. An MDI mode switch request gets a new search for
 * the same context, which WTEntityForm.SwitchMdiMode receives together with the old form.
 */
using System;
using System.Windows.Forms;
using GalviDex.Base;
using GalviDex.Base.UI.Search;

namespace GalviDex.Platform.Search
{
    public sealed class DXSearchValueSelector : IDXSearchValueSelector
    {
        public static DXSearchValueSelector Get() => new DXSearchValueSelector();

        private WTForm ParentForm;
        private Action<object> SearchResultHandlerAction;

        public void SelectValue(SearchContext searchContext, Action<object> searchResultHandler, WTForm callerForm)
        {
            ParentForm = callerForm;
            SearchResultHandlerAction = searchResultHandler;

            var newDXSearch = GetNewDXSearch(searchContext);
            newDXSearch.DisplayThis(callerForm?.MdiParent);
        }

        public event EventHandler SearchFormCancelled;

        /// <summary>
        /// Without a caller form, the help id uses the default language and the context's name in
        /// place of the form name.
        /// </summary>
        private IDXSearch GetNewDXSearch(SearchContext searchContext)
        {
            var partSearch = WTApplication.DxSearchLocator.Get(
                DXEntitySearchContextProvider.Instance
                    .GetEntitySearchContext(searchContext)
                    .SwitchTo(SearchMode.SimpleSelection)
                    .WithHelpContextId(
                        WTHelp.GetHelpContextId(ParentForm?.WTLang ?? WTLanguage.GetDefaultInstance(), ParentForm?.Name ?? searchContext.ToString())
                    )
            );

            // Removing first keeps this selector subscribed only once, even when the locator
            // returns a cached form it already subscribed to.
            UnsubscribeFromDXSearchResult(partSearch);
            SubscribeToDXSearchResult(partSearch);

            return partSearch;
        }

        private void SubscribeToDXSearchResult(IDXSearch dxF)
        {
            dxF.DataChanged += HandleDXPartSearchResult;
            dxF.MdiModeSwitchRequested += SwitchMdiMode;
            dxF.Cancelled += OnDXFormCancelled;
        }

        private void OnDXFormCancelled(object sender, EventArgs e)
        {
            SearchFormCancelled?.Invoke(sender, e);
        }

        private void UnsubscribeFromDXSearchResult(IDXSearch dxF)
        {
            dxF.Cancelled -= OnDXFormCancelled;
            dxF.DataChanged -= HandleDXPartSearchResult;
            dxF.MdiModeSwitchRequested -= SwitchMdiMode;
        }


        /// <summary>
        /// Detaching after delivery means a later selection in a reused form no longer reaches this
        /// handler.
        /// </summary>
        private void HandleDXPartSearchResult(object sender, SearchValueEventArgs<object> args)
        {
            SearchResultHandlerAction.Invoke(args.Value);
            UnsubscribeFromDXSearchResult((IDXSearch)sender);
        }

        /// <summary>
        /// Nothing happens when no caller form was given.
        /// </summary>
        private void SwitchMdiMode(object oldDxSearch, EventArgs a)
        {
            if (ParentForm != null)
                WTEntityForm.SwitchMdiMode(ParentForm, (Form)oldDxSearch,
                    GetNewDXSearch(((IDXSearch)oldDxSearch).SearchContext));
        }
    }
}
