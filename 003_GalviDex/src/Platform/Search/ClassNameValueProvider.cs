/*
 * Lets the user pick a class in the shared class search dialog and returns that class's Name,
 * looked up by its number. Until a usable value arrives the result stays a user cancel with an
 * empty string.
 */
using System;
using System.Globalization;
using GalviDex.Base;
using GalviDex.Base.UI.Search;

namespace GalviDex.Platform.Search
{
    class ClassNameValueProvider: IWTXResultProvider<string>
    {
        public WTXResult<string> GetResult()
        {
            var res = new WTXResult<string>(WTResult.UserCancel, "");

            var search = ClassSearch.GetInstance();

            search.DataChanged += (o, args) =>
                {
                    // The value is turned to text with the invariant culture before parsing, so a
                    // boxed 42 gives "42" and then 42. A value that is not an integer leaves res
                    // as it was.
                    if (long.TryParse(Convert.ToString(args.Value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var classNr))
                    {
                        res = new WTXResult<string>(
                            WTDataProvider.GetDefaultInstance().GetScalar(
                                string.Format(CultureInfo.InvariantCulture, "SELECT [Name] FROM Classes WHERE Nr={0}", classNr), (string)null)
                        );
                    }
                };
            
            search.ShowDialog();

            return res;
        }
    }
}
