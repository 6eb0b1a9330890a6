/*
 * Drives the wallet's main screen through the simulated device. It covers switching between its
 * sections, showing NXT and asset balances, listing transactions and opening one, and expanding
 * the grouped transaction list. It also covers sending NXT, an asset picked in a spinner, or the
 * default VOON asset, and filling the recipient from a scanned code. Some transfers are made
 * directly through money before the screen opens, so the views must show what the node holds.
 * After each send, Holding checks both accounts against worked balances.
 */
using System.Threading.Tasks;
using Xunit;
using static blockchain.Tests.Wallet;

namespace blockchain.Tests
{
    // The main screen, balances, history, sending NXT and assets, scanning a recipient.
    public class MainJobs
    {
        [Fact]
        public void MainScreenNavigationAndProgress()
        {
            using var w = Linked();
            string s = w.Screen();
            Assert.Contains("progressBar ProgressBar 100% (gone)", s); // balances loaded, bar hidden
            Assert.Contains("[0] NXT | Quantity : 10000", s);
            w.Device.Click("btnAccountTransfer");
            Assert.Contains("txtToAccountNo", w.Screen());
            // Buttons swap content inside MainActivity: after btnBuyOrder the transfer field from
            // the previous click is gone, while the activity stays the same.
            w.Device.Click("btnBuyOrder");
            s = w.Screen();
            Assert.Contains("btn_ViewPrices", s);
            Assert.DoesNotContain("txtToAccountNo", s);
            // The transaction list is a separate activity, so Back returns to MainActivity.
            w.Device.Click("btnListTransaction");
            Assert.Contains("[ListTransactionActivity]", w.Screen());
            w.Device.Back();
            // Reopening the asset view reloads the balances, and the progress bar must hide again.
            w.Device.Click("btnAccountAsset");
            s = w.Screen();
            Assert.Contains("[MainActivity]", s);
            Assert.Contains("progressBar ProgressBar 100% (gone)", s);
        }

        [Fact]
        public async Task AssetBalances()
        {
            using var w = Linked();
            // Bob sends Alice 0.5 GOLD before the view opens, so the GOLD row must include it:
            // 100.5.
            await new money().transferAsset(Bob, BobPhrase, Alice, null, await AssetId("GOLD"), "GOLD", "0.5", 2);
            w.Device.Click("btnAccountAsset");
            string s = w.Screen();
            // Confirmed and unconfirmed quantities are expected to match in every row.
            Assert.Contains("[0] NXT | Quantity : 10000 | Unconfirmed quantity : 10000", s);
            Assert.Contains("[1] VOON | Quantity : 5000 | Unconfirmed quantity : 5000", s);
            Assert.Contains("[2] GOLD | Quantity : 100.5 | Unconfirmed quantity : 100.5", s);
        }

        [Fact]
        public async Task TransactionHistoryToDetail()
        {
            using var w = Linked();
            await new money().transfer(null, Bob, "1", "5", AlicePhrase);
            w.Device.Click("btnAccountTransaction");
            string s = w.Screen();
            Assert.Contains("[0] Date : ", s);
            // A plain NXT payment carries no asset, so Quantity shows a dash.
            Assert.Contains("To : " + Bob + " | Amount : 5 | Fee : 1 | Quantity : -", s);
            // Row 0 is the payment just made.
            w.Device.Click("recyclerView", 0);
            s = w.Screen();
            Assert.Contains("[TransactionDetailActivity]", s);
            Assert.Contains("txtRecipientRS TextView \"" + Bob + "\"", s);
            Assert.Contains("txtAmount TextView \"5\"", s);
            Assert.Contains("txtFee TextView \"1\"", s);
        }

        [Fact]
        public async Task ExpandableTransactionList()
        {
            using var w = Linked();
            // The result is kept to compare its transaction id with the last child row once
            // expanded.
            var sent = await new money().transfer(null, Bob, "1", "2.5", AlicePhrase);
            w.Device.Click("btnListTransaction");
            string s = w.Screen();
            Assert.Contains("[0] ", s);
            // Type 0/0 is an ordinary NXT payment, type 0 subtype 0.
            Assert.Contains("Type : 0/0 | Amount : 2.5 NXT", s);
            Assert.DoesNotContain("[1] ", s);
            // Clicking the group row expands it, and its four children appear as rows 1 to 4 below
            // it.
            w.Device.Click("transactionListView", 0);
            s = w.Screen();
            Assert.Contains("[1] From : " + Alice, s);
            Assert.Contains("[2] To : " + Bob, s);
            Assert.Contains("[3] Fee : 1 NXT", s);
            Assert.Contains("[4] Transaction : " + sent.transactionJson.transaction, s);
        }

        [Fact]
        public async Task SendNxt()
        {
            using var w = Linked();
            w.Device.Click("btnAccountTransfer");
            Assert.Contains("txtBalanceNQT EditText \"10000\"", w.Screen());
            (string to, string amount, string toast)[] refused =
            {
                ("", "5", "Please enter the recipient account"),
                (Alice, "5", "You cannot send to your own account"),
                (Bob, "five", "Please enter a valid amount"),
                (Bob, "10000.5", "Not enough balance"),
            };
            // Each refused input must give its toast and open no confirmation dialog; typing
            // replaces a field's text, so each row sets both fields afresh.
            foreach (var (to, amount, toast) in refused)
            {
                w.Device.Type("txtToAccountNo", to);
                w.Device.Type("txtTransferAmount", amount);
                w.Device.Click("btn_transfer");
                string s = w.Screen();
                Assert.Contains("toast: " + toast, s);
                Assert.DoesNotContain("dialog:", s);
            }

            // Bob stays in the recipient field from the last refused row, so only the amount
            // changes.
            w.Device.Type("txtTransferAmount", "12.5");
            w.Device.Click("btn_transfer");
            Assert.Contains("dialog: Send this amount of NXT?", w.Screen());
            w.ConfirmWithPin();
            string detail = w.Screen();
            Assert.Contains("[TransactionDetailActivity]", detail);
            Assert.Contains("txtAmount TextView \"12.5\"", detail);
            // 10000 − 12.5 − 1 fee = 9986.5 left for Alice.
            Assert.Equal(10000 - 12.5m - 1, await Holding(Alice, "NXT"));
            Assert.Equal(10012.5m, await Holding(Bob, "NXT"));

            w.Device.Back();
            // Back from the detail returns to the transfer screen; with the balance field emptied,
            // the test expects even 1 NXT to be refused.
            w.Device.Type("txtBalanceNQT", ""); // as before the balance has loaded
            w.Device.Type("txtToAccountNo", Bob);
            w.Device.Type("txtTransferAmount", "1");
            w.Device.Click("btn_transfer");
            Assert.Contains("toast: Not enough balance", w.Screen());
        }

        [Theory]
        [InlineData(0, "NXT", "3")]
        [InlineData(2, "GOLD", "2.5")]
        public async Task SendAssetOrNxtViaSpinner(int position, string name, string amount)
        {
            using var w = Linked();
            // Bob's holding is read first, so the later check holds whatever he started with.
            decimal bobBefore = await Holding(Bob, name);
            w.Device.Click("btnAssetTransfer");
            w.Device.Select("assetSpinner", position);
            // The printed spinner rows mark the selected one with an asterisk.
            Assert.Contains("[" + position + "] " + name + " *", w.Screen());
            w.Device.Type("txtToAccountNo", Bob);
            w.Device.Type("txtTransferAmount", amount);
            w.Device.Click("btn_transfer");
            Assert.Contains("dialog: Send this transfer?", w.Screen());
            w.ConfirmWithPin();
            string s = w.Screen();
            Assert.Contains("[TransactionDetailActivity]", s);
            Assert.Contains("txtAssetName TextView \"" + name + "\"", s);
            decimal sent = decimal.Parse(amount);
            Assert.Equal(bobBefore + sent, await Holding(Bob, name));
            // The 1 NXT fee always comes out of Alice's NXT, and when the asset is NXT the amount
            // too: 10000 − 1 − 3 = 9996 for row 0, 9999 for GOLD.
            Assert.Equal(10000 - 1 - (name == "NXT" ? sent : 0), await Holding(Alice, "NXT"));
        }

        [Fact]
        public async Task SendDefaultAsset()
        {
            using var w = Linked();
            w.Device.Click("btnSingleAssetTransfer");
            // This screen opens on her VOON balance of 5000, not her NXT.
            Assert.Contains("BalanceNQT EditText \"5000\"", w.Screen());
            w.Device.Type("RecipientNo", Bob);
            // Half a unit over the balance must be refused before any dialog opens.
            w.Device.Type("TransferAmount", "5000.5");
            w.Device.Click("btn_Submit");
            Assert.Contains("toast: Not enough balance", w.Screen());

            w.Device.Type("TransferAmount", "7.25");
            w.Device.Click("btn_Submit");
            Assert.Contains("dialog: Send this asset?", w.Screen());
            w.ConfirmWithPin();
            string s = w.Screen();
            Assert.Contains("[TransactionDetailActivity]", s);
            Assert.Contains("toast: Sent to " + Bob + " successfully", s);
            Assert.Contains("txtQuantity TextView \"7.25\"", s);
            // Bob's 2000 VOON plus 7.25, and Alice's 5000 less 7.25.
            Assert.Equal(2007.25m, await Holding(Bob, "VOON"));
            Assert.Equal(4992.75m, await Holding(Alice, "VOON"));
        }

        [Theory]
        [InlineData("btnAccountTransfer", "btnScanQr", "txtToAccountNo")]
        [InlineData("btnAssetTransfer", "btnScanQr", "txtToAccountNo")]
        [InlineData("btnSingleAssetTransfer", "btn_ScanQR", "RecipientNo")]
        public void ScanRecipientCode(string screen, string scanButton, string recipient)
        {
            // The same check runs for each transfer screen, each with its own scan button and
            // recipient field id.
            using var w = Linked();
            w.Device.Click(screen);
            w.Device.Click(scanButton); // nothing shown to the camera: the field stays empty
            Assert.Contains(recipient + " EditText \"\"", w.Screen());
            w.Device.Scan(Bob);
            // The second scan fills the recipient field with Bob's account.
            w.Device.Click(scanButton);
            Assert.Contains(recipient + " EditText \"" + Bob + "\"", w.Screen());
        }
    }
}
