/*
 * Drives the app's start screens through Wallet's Device: the first launch, PIN setup, linking an
 * existing account or creating a new one, unlocking on later starts, the expired trial, and the
 * stored account setting. Each test types into views and clicks them by name, then reads the
 * screen text for the activity shown, toasts, dialogs and field values. Later starts go through
 * Wallet.Restart, which keeps the data folder, so what one step saved decides what the next launch
 * shows.
 */
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;
using static blockchain.Tests.Wallet;

namespace blockchain.Tests
{
    // First start, linking or creating the account, unlocking, the trial, the account settings.
    public class StartJobs
    {
        [Fact]
        public void FirstStart_SetsTrialAndPin()
        {
            using var w = new Wallet();
            w.Launch();
            Assert.Contains("[SetupPinActivity]", w.Screen());
            // The check runs right after the first launch, before any PIN is set.
            Assert.False(new appHelper().isExpired()); // the trial starts now

            // A 4-digit PIN is refused for length and a mismatched confirmation is refused; only
            // equal 8-digit entries move on to linking.
            w.SetupPin("1234", "1234");
            Assert.Contains("toast: PIN must be at least 8 digits", w.Screen());
            w.SetupPin(Pin, "12345679");
            Assert.Contains("toast: PIN does not match", w.Screen());
            w.SetupPin(Pin, Pin);
            Assert.Contains("[LinkAccountActivity]", w.Screen());
        }

        [Fact]
        public void LinkExistingAccount()
        {
            using var w = new Wallet();
            w.Launch();
            w.SetupPin(Pin, Pin);
            w.Link(Alice, "too short a phrase");
            Assert.Contains("toast: Secret phrase must be at least 35 characters", w.Screen());
            // BobPhrase is long enough, so it gets past the length check but does not belong to
            // alice's account.
            w.Link(Alice, BobPhrase);
            Assert.Contains("toast: Wrong secret phrase", w.Screen());

            // Retrieving only finds the account; nothing is linked until Save is clicked.
            w.Link(Alice, AlicePhrase);
            string s = w.Screen();
            Assert.Contains("Account found. Press Save to link it to this wallet", s);
            // The trailing newline makes the button text match "Save" exactly.
            Assert.Contains("btn_LinkAccountSave Button \"Save\"\n", s);
            w.Device.Click("btn_LinkAccountSave");
            s = w.Screen();
            Assert.Contains("[MainActivity]", s);
            Assert.Contains("toast: Wallet saved", s);
            // Alice's NXT balance on the node is shown once the wallet is linked.
            Assert.Contains("NXT | Quantity : 10000", s);
        }

        [Fact]
        public async Task CreateNewAccount()
        {
            const string phrase = "a brand new phrase that nobody has used before today";
            using var w = new Wallet();
            w.Launch();
            w.SetupPin(Pin, Pin);
            w.Device.Click("btn_LinkAccountCreateNew");
            // Matching but short phrases are refused for length before they are compared.
            w.Device.Type("txt_LinkAccountSecretPhrase", "short");
            w.Device.Type("txt_ConfirmAcct_secretPhrase", "short");
            w.Device.Click("btn_ConfirmSecretPhrase");
            Assert.Contains("toast: Secret phrase must be at least 35 characters", w.Screen());
            w.Device.Type("txt_LinkAccountSecretPhrase", phrase);
            w.Device.Type("txt_ConfirmAcct_secretPhrase", phrase + " x");
            w.Device.Click("btn_ConfirmSecretPhrase");
            Assert.Contains("toast: Secret phrases do not match", w.Screen());

            w.Device.Type("txt_LinkAccountSecretPhrase", phrase + " "); // a space typed after it is no part of it
            w.Device.Type("txt_ConfirmAcct_secretPhrase", phrase);
            w.Device.Click("btn_ConfirmSecretPhrase");
            // The account number is derived from the phrase, so it is asked from the node and
            // compared with the field the screen fills in.
            string account = (await new money().getAccountId(phrase)).accountRS;
            Assert.Contains("txt_LinkAccountAccountNo EditText \"" + account + "\"", w.Screen());
            w.Device.Click("btn_Start_Wallet");
            Assert.Contains("[MainActivity]", w.Screen());

            w.Restart(); // the new account is what the wallet now holds
            // The transfer screen's From field shows the account the wallet has saved.
            w.Keypad(Pin);
            w.Device.Click("btnAccountTransfer");
            Assert.Contains("txtFromAccountNo EditText \"" + account + "\"", w.Screen());
        }

        [Fact]
        public void UnlockOnLaterStart()
        {
            using var w = Linked();
            w.Restart();
            Assert.Contains("[KeypadActivity]", w.Screen());
            // A wrong PIN clears the field, so the right PIN is typed from the start.
            w.Keypad("87654321");
            string s = w.Screen();
            Assert.Contains("toast: PIN does not match", s);
            Assert.Contains("pinTxt EditText \"\"", s);
            w.Keypad(Pin);
            s = w.Screen();
            Assert.Contains("[MainActivity]", s);
            // VOON is alice's asset on the node; seeing it shows that her account was opened.
            Assert.Contains("VOON | Quantity : 5000", s);
        }

        [Fact]
        public void ExpiredTrial_UnpaidLocked_PaidOpens()
        {
            using var w = Linked();
            // With T3_1 blank, the trial reads as expired at the next unlock, and the node does
            // not yet list alice as paid.
            new appHelper().saveset("T3_1", ""); // no expiry date stored
            w.Restart();
            w.Keypad(Pin);
            string s = w.Screen();
            Assert.Contains("dialog: Your trial has expired. Please pay to keep using the wallet [neutral: OK]", s);
            Assert.DoesNotContain("[MainActivity]", s);
            // Dismissing the dialog leaves no activity open, so the wallet cannot be used.
            w.Device.Dialog("neutral");
            Assert.Contains("[no activity]", w.Screen());

            // Payment is checked again at the next unlock and now lets alice in.
            w.Node.MarkPaid(Alice);
            w.Restart();
            w.Keypad(Pin);
            Assert.Contains("[MainActivity]", w.Screen());
            Assert.False(new appHelper().isExpired()); // paid: never expires
        }

        [Fact]
        public void AccountSettingRoundTrip()
        {
            using var w = Linked();
            var helper = new appHelper();
            // The setting is decrypted with the PIN; FindAccount returns null for an account that
            // is not stored, and a wrong PIN throws while decrypting.
            var accounts = helper.LoadAccountSetting(Pin);
            accountConfigDTO mine = helper.FindAccount(accounts, Alice);
            Assert.Equal(AlicePhrase, mine.secretPhrase);
            Assert.Null(helper.FindAccount(accounts, Bob));
            Assert.ThrowsAny<CryptographicException>(() => helper.LoadAccountSetting("87654321"));

            // The loaded object is edited and saved again under the same PIN, then reloaded to
            // show that bob's phrase was stored.
            mine.accountNo = Bob;
            mine.secretPhrase = BobPhrase;
            helper.save_account_setting(mine, Pin);
            Assert.Equal(BobPhrase, helper.FindAccount(helper.LoadAccountSetting(Pin), Bob).secretPhrase);
            w.Restart(); // the app now opens bob's account
            w.Keypad(Pin);
            w.Device.Click("btnAccountTransfer");
            Assert.Contains("txtFromAccountNo EditText \"" + Bob + "\"", w.Screen());
        }
    }
}
