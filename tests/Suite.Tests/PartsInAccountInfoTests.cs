/*
 * Tests for PartsInAccountInfo that check four things: which rows are shown, which are greyed,
 * which account name a row displays, and how a row's amount is split into ordered, available and
 * stock counts by its account type.
 */
using GalviDex.Base;
using GalviDex.Platform.WTEntities;
using Xunit;

namespace Suite.Tests
{
    public class PartsInAccountInfoTests
    {
        /// <summary>
        /// Gives the two account names different values so the display-name assertions can tell
        /// which one a row picked.
        /// </summary>
        private static PartsInAccountInfo Row(WTAccountTypes type, int amount, bool commission = false) =>
            new PartsInAccountInfo() { AccountTypeNr = (int)type, Amount = amount, HasCommission = commission, AccountName = "Store", FromAccountName = "Supplier" };

        [Fact]
        public void IsDisplayable_hides_empty_in_use_rows_and_other_account_types()
        {
            Assert.False(Row(WTAccountTypes.InUse, 0).IsDisplayable);
            Assert.True(Row(WTAccountTypes.InUse, 2).IsDisplayable);
            Assert.True(Row(WTAccountTypes.InStock, 0).IsDisplayable);
            Assert.True(Row(WTAccountTypes.Ordered, 0).IsDisplayable);
            // A bare row with type number 99 is expected to stay hidden even with a nonzero
            // amount.
            Assert.False(new PartsInAccountInfo() { AccountTypeNr = 99, Amount = 5 }.IsDisplayable);
        }

        [Fact]
        public void In_use_and_uncommissioned_ordered_rows_are_greyed_and_ordered_ones_show_the_source_account()
        {
            Assert.True(Row(WTAccountTypes.InUse, 1).IsGreyed);
            Assert.True(Row(WTAccountTypes.Ordered, 1).IsGreyed);
            Assert.False(Row(WTAccountTypes.Ordered, 1, commission: true).IsGreyed);
            Assert.False(Row(WTAccountTypes.InStock, 1).IsGreyed);
            // An ordered row without commission shows the supplier, not the store. All names carry
            // a two-space indent.
            Assert.Equal("  Supplier", Row(WTAccountTypes.Ordered, 1).DisplayName);
            Assert.Equal("  Store", Row(WTAccountTypes.Ordered, 1, commission: true).DisplayName);
            Assert.Equal("  Store", Row(WTAccountTypes.InStock, 1).DisplayName);
        }

        [Fact]
        public void Amounts_count_as_ordered_available_or_stock_by_account_type()
        {
            var stock = Row(WTAccountTypes.InStock, 3);
            var inUse = Row(WTAccountTypes.InUse, 4);
            var ordered = Row(WTAccountTypes.Ordered, 5);
            Assert.Equal((0, 3, 3), (stock.Ordered, stock.Available, stock.Stock));
            // An in-use amount counts toward stock but not toward availability.
            Assert.Equal((0, 0, 4), (inUse.Ordered, inUse.Available, inUse.Stock));
            Assert.Equal((5, 0, 0), (ordered.Ordered, ordered.Available, ordered.Stock));
        }
    }
}
