/*
 * Checks the wallet's rules below its screens: the PIN check and the encrypted secrets stored when
 * alice's account is linked, the NQT and QNT conversions and node timestamps in displayHelper,
 * what money sends to a nxt.NodeServer, the trial expiry and payment checks, and how the order and
 * link screens react to bad input, an account with no assets and a node that is gone. Tests that
 * need a linked wallet start from Wallet.Linked; the others build a bare Wallet or NodeServer and
 * point setting.node_url or setting.payment_url at it before calling money. The setting URLs are
 * static, and Wallet.cs turns off parallel runs so tests do not overwrite each other's URLs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;
using static blockchain.Tests.Wallet;

namespace blockchain.Tests
{
    // The rules the jobs rest on: PIN and secrets, unit conversions, the trial, the checks before sending.
    public class Rules
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test runs with "." as the decimal
        /// point; expected strings such as "1.5" rely on it.
        /// </summary>
        public Rules() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; // as on the device

        /// <summary>
        /// The right PIN passes the check against T0 and decrypts T1 and T2; a wrong PIN fails the
        /// check, and decrypting T1 with it throws a CryptographicException or a subclass of it.
        /// </summary>
        [Theory]
        [InlineData(Pin, true)]
        [InlineData("12345679", false)]
        public void PinHashAndSecrets_AsLinkStoresThem(string pin, bool right)
        {
            // Linked runs the first start, so T0, T1 and T2 are written before they are read.
            using var w = Linked();
            var helper = new appHelper();
            Assert.Equal(right, security.authentication(helper.retrieveset("T0"), pin));
            if (right)
            {
                // T1 decrypts to the secret phrase and T2 to the account number.
                Assert.Equal(AlicePhrase, security.getSecretPhrase(helper.retrieveset("T1"), pin));
                Assert.Equal(Alice, security.getAcctNo(helper.retrieveset("T2"), pin));
            }
            else
                Assert.ThrowsAny<CryptographicException>(() => security.getSecretPhrase(helper.retrieveset("T1"), pin));
        }

        /// <summary>
        /// 1 NXT is 10^8 NQT, so 150000000 / 10^8 gives 1.5, and zero is shown as "0" with no
        /// trailing decimals.
        /// </summary>
        [Theory]
        [InlineData("150000000", "1.5")]
        [InlineData("0", "0")]
        public void NqtToUnit(string nqt, string nxt) => Assert.Equal(nxt, displayHelper.nqtToUnit(nqt));

        /// <summary>
        /// 250 QNT with 2 decimals is 250 / 10^2 = 2.5 units.
        /// </summary>
        [Theory]
        [InlineData("250", 2, "2.5")]
        [InlineData("0", 8, "0")]
        public void QntToUnit(string qnt, int decimals, string units) => Assert.Equal(units, displayHelper.qntToUnit(qnt, decimals));

        // priceNQT is per QNT; a unit holds 10^decimals QNT
        [Theory]
        [InlineData("15000", 4, "1.5")]
        [InlineData("0", 2, "0")]
        public void UnitToPrice(string priceNQT, int decimals, string price) => Assert.Equal(price, displayHelper.UnitToPrice(priceNQT, decimals));

        // node timestamps count seconds from 2013-11-24 12:00:00 UTC; shown in local time
        [Fact]
        public void UnixToDate_ShowsTheNodeTime()
        {
            // 3600 seconds after the node epoch is 13:00:00 UTC on that day, before the conversion
            // to local time.
            int seconds = 3600;
            DateTime expected = new DateTime(2013, 11, 24, 12, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
            // ParseExact throws unless unixToDate returns exactly this day/month/year 24-hour
            // layout.
            DateTime shown = DateTime.ParseExact(displayHelper.unixToDate(seconds.ToString()), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((expected - shown).TotalSeconds, 0, 1); // shown a second early: the offset runs an hour less a second ahead, and unixToDate takes the hour off
            // An empty timestamp yields an empty string rather than an exception.
            Assert.Equal("", displayHelper.unixToDate(""));
        }

        // what the node records for what the user typed: amounts in NQT, quantities in QNT, prices in NQT per QNT
        [Theory]
        [InlineData("send", "NXT", "2.5", null, "250000000", null)]
        [InlineData("transfer", "GOLD", "1.25", null, "125", null)]
        [InlineData("bid", "VOON", "3", "0.5", "30000", "5000")]
        [InlineData("ask", "GOLD", "2", "150", "200", "150000000")]
        public async Task Money_ConvertsUnitsAsTheNodeRecordsThem(string kind, string asset, string quantity, string price, string recorded, string priceNQT)
        {
            // A new server for each case keeps alice's transaction list down to this case's
            // transaction, which the Single call below needs.
            using var node = new nxt.NodeServer();
            setting.node_url = node.Url + "/nxt";
            var m = new money();
            // The send case never reads a, so only the transfer, bid and ask cases need the asset
            // to be listed by the node.
            AssetType a = (await m.getAssetList()).assets.FirstOrDefault(x => x.name == asset);
            switch (kind)
            {
                // 2.5 NXT becomes 2.5 × 10^8 = 250000000 NQT.
                case "send": await m.transfer(null, Bob, setting.transfer_fees, quantity, AlicePhrase); break;
                // The expected 125 QNT for 1.25 units implies GOLD has 2 decimals: 1.25 × 10^2.
                case "transfer": await m.transferAsset(Alice, AlicePhrase, Bob, null, a.asset, asset, quantity, a.decimals); break;
                // VOON: 3 units becoming 30000 QNT implies 4 decimals, and a price of 0.5 NXT per
                // unit is 0.5 × 10^8 NQT spread over 10^4 QNT, so 5000 NQT per QNT.
                case "bid": await m.placeBidOrder(a.asset, quantity, price, a.decimals.ToString(), AlicePhrase); break;
                // GOLD: 2 × 10^2 = 200 QNT, and 150 NXT per unit is 150 × 10^8 / 10^2 = 150000000
                // NQT per QNT.
                case "ask": await m.placeAskOrder(a.asset, quantity, price, a.decimals.ToString(), AlicePhrase); break;
            }
            // Single throws unless exactly one transaction was recorded for alice.
            transactionDTO t = (await m.getBlockChainTransactions(Alice)).transactions.Single();
            // Every kind pays a fee of 1 NXT, which is 10^8 NQT.
            Assert.Equal("100000000", t.feeNQT);
            Assert.Equal(recorded, kind == "send" ? t.amountNQT : t.attachment.quantityQNT);
            // The send and transfer cases expect null, so no price may be recorded for them.
            Assert.Equal(priceNQT, t.attachment.priceNQT);
        }

        /// <summary>
        /// A fresh expiry date and the never-expire mark both leave the trial open; no stored date,
        /// or a T3_2 value that is not a date, counts as expired.
        /// </summary>
        [Theory]
        [InlineData("saved", false)]
        [InlineData("never", false)]
        [InlineData("missing", true)]
        [InlineData("damaged", true)]
        public void Trial_IsExpired(string stored, bool expired)
        {
            // The Wallet is never launched, so the only trial data is what the case writes below.
            using var w = new Wallet();
            var helper = new appHelper();
            if (stored == "saved") helper.save_expiryDate();
            if (stored == "never") helper.save_neverExpiredDate();
            // The valid date is saved first and then T3_2 is overwritten, so only the stored value
            // is damaged.
            if (stored == "damaged") { helper.save_expiryDate(); helper.saveset("T3_2", "not a date"); }
            Assert.Equal(expired, helper.isExpired());
        }

        [Fact]
        public async Task Trial_UnpaidStaysLocked()
        {
            using var node = new nxt.NodeServer();
            setting.payment_url = node.Url + "/payment";
            Assert.False(await new money().appIsPaid(Alice));
            // Payment is checked per account: marking bob paid leaves alice unpaid.
            node.MarkPaid(Bob);
            Assert.False(await new money().appIsPaid(Alice));
            node.MarkPaid(Alice);
            Assert.True(await new money().appIsPaid(Alice));
        }

        // buy (quantity, price, fab) and sell (editTextQuantity, editPrice, btn_Submit): nothing is placed
        [Theory]
        [InlineData("btnBuyOrder", "quantity", "", "fab", "Please enter a valid quantity")]
        [InlineData("btnBuyOrder", "price", "", "fab", "Please enter a valid price")]
        [InlineData("btnSellOrder", "editTextQuantity", "", "btn_Submit", "Please enter a valid quantity")]
        [InlineData("btnSellOrder", "editPrice", "", "btn_Submit", "Please enter a valid price")]
        [InlineData("btnBuyOrder", "quantity", "abc", "fab", "Please enter a valid quantity")] // the total is left as it was
        [InlineData("btnSellOrder", "editPrice", "x1", "btn_Submit", "Please enter a valid price")]
        public async Task OrderChecks_BeforeSending(string screen, string field, string value, string submit, string toast)
        {
            // Alice's account holds assets, so an empty open-order list shows that the check
            // stopped the order, not the node.
            using var w = Linked();
            w.Device.Click(screen);
            w.Device.Type(field, value);
            w.Device.Click(submit);
            string s = w.Screen();
            Assert.Contains("toast: " + toast, s);
            // No dialog means the confirm-and-PIN step was never reached.
            Assert.DoesNotContain("dialog:", s);
            // An order that was placed would show up in the node's open orders for alice.
            Assert.Empty((await new money().getAccountOpenOrder(Alice)).openOrders);
        }

        // an account that holds no asset: the order is refused once the PIN is given
        [Theory]
        [InlineData("btnBuyOrder", "fab", "The buy order could not be placed")]
        [InlineData("btnSellOrder", "btn_Submit", "The sell order could not be placed")]
        public async Task OrderChecks_NoAssetToTrade(string screen, string submit, string toast)
        {
            // Linked always uses alice, so this account is linked step by step; getAccountId gives
            // the account that belongs to the phrase.
            const string phrase = "a fresh account that holds no asset of any kind yet";
            using var w = new Wallet();
            w.Launch();
            w.SetupPin(Pin, Pin);
            w.Link((await new money().getAccountId(phrase)).accountRS, phrase);
            w.Device.Click("btn_LinkAccountSave");
            w.Device.Click(screen);
            // The fields are left as they are; the refusal has to come from the node after the
            // PIN, not from the input checks.
            w.Device.Click(submit);
            w.ConfirmWithPin();
            string s = w.Screen();
            Assert.Contains("[MainActivity]", s);
            Assert.Contains("toast: " + toast, s);
        }

        // the node out of reach: the screen says so and the app goes on
        [Theory]
        [InlineData("btnAccountAsset", "Network not found. Please check your connection")]
        [InlineData("btnAssetTransfer", "Unable to get the balance")]
        [InlineData("btnSingleAssetTransfer", "Cannot reach the network. Please check your connection")]
        [InlineData("btnBuyOrder", "Network not found. Please check your connection")]
        [InlineData("btnSellOrder", "Cannot reach the network. Please check your connection")]
        public void NodeUnreachable_ScreenSaysSo(string screen, string toast)
        {
            // Linking needs the node, so it is stopped only after Linked returns; only the
            // requests the screen makes later fail.
            using var w = Linked();
            w.Node.Dispose();
            w.Device.Click(screen);
            string s = w.Screen();
            Assert.Contains("[MainActivity]", s);
            // The pattern takes any percentage; the bar has to be hidden once the request has
            // failed.
            Assert.Matches(@"progressBar ProgressBar \d+% \(gone\)", s);
            Assert.Contains("toast: " + toast, s);
        }

        [Fact]
        public void NodeUnreachable_LinkAndCreateSaySo()
        {
            using var w = new Wallet();
            w.Launch();
            w.SetupPin(Pin, Pin);
            // The PIN is set first; the node is stopped before the account is retrieved.
            w.Node.Dispose();
            w.Link(Alice, AlicePhrase);
            Assert.Contains("toast: Network not found. Please check your connection", w.Screen());
            w.Device.Click("btn_LinkAccountCreateNew");
            w.Device.Type("txt_LinkAccountSecretPhrase", AlicePhrase);
            w.Device.Type("txt_ConfirmAcct_secretPhrase", AlicePhrase);
            // The two phrases match and are long enough, so only the missing node can make the
            // creation fail, and the screen stays on LinkAccountActivity.
            w.Device.Click("btn_ConfirmSecretPhrase");
            string s = w.Screen();
            Assert.Contains("[LinkAccountActivity]", s);
            Assert.Contains("toast: The account could not be created", s);
        }
    }
}
