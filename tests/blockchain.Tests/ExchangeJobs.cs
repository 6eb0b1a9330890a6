/*
 * Drives the wallet app through the simulated device to place VOON buy and sell orders at a price
 * picked from the order book, to open and cancel an open order, and to read GOLD trade history.
 * Each test starts from Linked() and disposes it at the end. After acting on the screen, each test
 * reads the result back from the node through money calls, such as trade history, open orders or
 * Holding. That way the UI's confirmation and the ledger's state are both checked.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static blockchain.Tests.Wallet;

namespace blockchain.Tests
{
    // Buy and sell orders with a picked price, open orders and their cancelling, trade history.
    public class ExchangeJobs
    {
        /// <summary>
        /// Account expected as the owner of every listed order in both order-book pickers.
        /// </summary>
        const string Maker = "NXT-P437-DF72-FQM6-ADHWQ";

        [Fact]
        public async Task BuyOrder_PickSellPrice()
        {
            using var w = Linked();
            w.Device.Click("btnBuyOrder");
            string s = w.Screen();
            Assert.Contains("balanceNQT EditText \"10000\"", s); // her NXT, not her VOON
            Assert.Contains("price EditText \"1.5\"", s);        // the best VOON ask
            w.Device.Click("btn_ViewPrices");
            s = w.Screen();
            Assert.Contains("[PickOrderActivity]", s);
            Assert.Contains("[0] " + Maker + " | 1000 | 1.5 | 1500", s);
            Assert.Contains("[1] " + Maker + " | 500 | 2 | 1000", s);
            // Picking row 1 copies its price, 2, into the price field, above the best ask of 1.5.
            w.Device.Click("activequestionslist", 1);
            Assert.Contains("price EditText \"2\"", w.Screen());
            w.Device.Type("quantity", "10");
            w.Device.Click("fab");
            Assert.Contains("dialog: Place this buy order?", w.Screen());
            w.ConfirmWithPin();
            s = w.Screen();
            Assert.Contains("[ExgOrderDetailActivity]", s);
            Assert.Contains("txtAssetName TextView \"VOON\"", s);
            Assert.Contains("txtQuantity TextView \"10\"", s);
            Assert.Contains("txtPrice TextView \"2\"", s);

            // The bid at 2 crosses the resting ask of 1.5, so a single trade runs at the ask's
            // price, while the detail screen still shows the order's own price of 2.
            TradeDTO trade = (await new money().getTradeHistory(Alice)).trades.Single();
            Assert.Equal(Alice, trade.buyerRS);
            Assert.Equal("100000", trade.quantityQNT); // 10 VOON
            // 1.5 NXT is 150000000 NQT, spread over the 10000 QNT in one VOON at four decimals,
            // which gives 15000 NQT per QNT.
            Assert.Equal("15000", trade.priceNQT);     // at the resting ask, 1.5 NXT a unit
            Assert.Equal(5010m, await Holding(Alice, "VOON"));
            // 10 VOON at 1.5 costs 15 NXT, and the 1 NXT fee comes on top: 10000 − 15 − 1 = 9984.
            Assert.Equal(10000 - 15 - 1m, await Holding(Alice, "NXT"));
        }

        [Fact]
        public async Task SellOrder_PickBuyPrice()
        {
            using var w = Linked();
            w.Device.Click("btnSellOrder");
            string s = w.Screen();
            Assert.Contains("editTextBalanceNQT EditText \"10000\"", s);
            Assert.Contains("editPrice EditText \"1\"", s); // the best VOON bid
            w.Device.Click("btn_ViewBuyOrder");
            s = w.Screen();
            Assert.Contains("[0] " + Maker + " | 1000 | 1 | 1000", s);
            Assert.Contains("[1] " + Maker + " | 500 | 0.8 | 400", s);
            // Row 1 is the lower bid, 0.8, under the best bid of 1.
            w.Device.Click("activequestionslist", 1);
            Assert.Contains("editPrice EditText \"0.8\"", w.Screen());
            w.Device.Type("editTextQuantity", "4");
            w.Device.Click("btn_Submit");
            Assert.Contains("dialog: Place this sell order?", w.Screen());
            w.ConfirmWithPin();
            s = w.Screen();
            Assert.Contains("[ExgOrderDetailActivity]", s);
            Assert.Contains("txtQuantity TextView \"4\"", s);
            Assert.Contains("txtPrice TextView \"0.8\"", s);

            // Selling at 0.8 meets the resting bid of 1, so the trade runs at 1 NXT a unit rather
            // than at the picked price.
            TradeDTO trade = (await new money().getTradeHistory(Alice)).trades.Single();
            Assert.Equal(Alice, trade.sellerRS);
            Assert.Equal("40000", trade.quantityQNT);
            // 1 NXT is 100000000 NQT, spread over 10000 QNT a unit, which gives 10000 NQT per QNT.
            Assert.Equal("10000", trade.priceNQT); // at the resting bid, 1 NXT a unit
            Assert.Equal(4996m, await Holding(Alice, "VOON"));
            // She gains 4 × 1 NXT and pays the 1 NXT fee: 10000 + 4 − 1 = 10003.
            Assert.Equal(10000 + 4 - 1m, await Holding(Alice, "NXT"));
        }

        [Fact]
        public async Task OpenOrders_DetailAndCancel()
        {
            using var w = Linked();
            // The bid is placed straight through money, outside the UI, so the open-orders screen
            // must fetch it from the node; 5 at 0.5 gives the 2.5 total in the row.
            await new money().placeBidOrder(await AssetId("VOON"), "5", "0.5", "4", AlicePhrase);
            w.Device.Click("btnOpenOrder");
            Assert.Contains("[1] Buy order(VOON) | 5 | 0.5 | 2.5", w.Screen()); // row 0 is the header
            w.Device.Click("recyclerView", 1);
            string s = w.Screen();
            Assert.Contains("[OpenOrderDetailActivity]", s);
            Assert.Contains("txtPrice TextView \"0.5\"", s);
            // Cancelling asks for the PIN on the keypad without a confirmation dialog first.
            w.Device.Click("btnCancelOrder");
            w.Keypad(Pin);
            s = w.Screen();
            Assert.Contains("toast: Order cancelled", s);
            Assert.Contains("[MainActivity]", s);
            // Confirms at the node that the cancel took effect, not only that the toast appeared.
            Assert.Empty((await new money().getAccountOpenOrder(Alice)).openOrders);
        }

        [Fact]
        public async Task TradeHistory_UnitPrice()
        {
            using var w = Linked();
            // A GOLD bid of 2 units at 120 is placed directly; the history row expects unit price
            // 120 and a total of 2 × 120 = 240.
            await new money().placeBidOrder(await AssetId("GOLD"), "2", "120", "2", AlicePhrase);
            w.Device.Click("btnTradeHistory");
            string s = w.Screen();
            Assert.Contains("[0] GOLD | Date : ", s);
            Assert.Contains("Unit price : 120 | Quantity : 2 | Total price : 240", s);
            // The buyer is Alice's own account, so it is shown as Me.
            Assert.Contains("Buyer : Me", s);
        }
    }
}
