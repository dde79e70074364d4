/*
 * Holds one account's amount of a part and works out how it is shown: whether it is listed,
 * whether it is greyed, its label, and whether the amount counts as ordered, available or stock.
 */
using System.Linq;

using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
  public class PartsInAccountInfo
  {
    public string AccountName { get; set; }
    public string FromAccountName { get; set; }
    public string AccountTypeName { get; set; }
    public bool HasCommission { get; set; }
    public int AccountTypeNr { get; set; }
    public int AccountNr { get; set; }
    public int Amount { get; set; }
    public int SiteNr { get; set; }

    public WTAccountTypes AccountType => (WTAccountTypes)AccountTypeNr;

    /// <summary>
    /// Because &amp;&amp; binds before ||, a line is listed when Amount is above 0, or when it is 0
    /// for InStock or Ordered. Example: InUse with 0 is hidden, InStock with 0 is shown, and any
    /// negative amount is hidden.
    /// </summary>
    internal bool IsDisplayable => AccountType.IsOneOf(WTAccountTypes.InStock, WTAccountTypes.InUse, WTAccountTypes.Ordered) && (AccountType != WTAccountTypes.InUse && Amount == 0 || Amount > 0);

    internal bool IsGreyed => AccountType == WTAccountTypes.InUse || (AccountType == WTAccountTypes.Ordered && !HasCommission);

    /// <summary>
    /// Ordered lines without a commission show the source account name instead. Every label is
    /// indented by two spaces.
    /// </summary>
    public string DisplayName => "  " + (AccountType == WTAccountTypes.Ordered && !HasCommission ? FromAccountName : AccountName);

    public int Ordered => AccountType == WTAccountTypes.Ordered ? Amount : 0;

    public int Available => AccountType == WTAccountTypes.InStock ? Amount : 0;
    public int Stock => new[] { WTAccountTypes.InStock, WTAccountTypes.InUse }.Contains(AccountType) ? Amount : 0;

    public override string ToString()
    {
      return
        $"{GetType().Name}: FromAccount=<{FromAccountName}>, Account=<{AccountName}({AccountNr})> of site {SiteNr}, AccountType=<{AccountType}({AccountTypeNr})"
        + $", Amount={Amount}>, HasCommission={HasCommission}"
        + $" => <{DisplayName}>: Ordered={Ordered}, Available={Available}, Stock={Stock}, IsGreyed={IsGreyed}";
    }
  }
}
