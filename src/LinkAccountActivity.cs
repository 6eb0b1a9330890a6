/*
 * Links a wallet to the PIN chosen in SetupPinActivity, either by importing an existing account or
 * by registering a new secret phrase, and stores the PIN hash plus the PIN-encrypted phrase and
 * account number. OnCreate reads the clear PIN and other extras and shows the link layout, where
 * Retrieve asks money.getAccountId for the account of the typed phrase and unlocks Save only when
 * that account equals the typed account number. Create New swaps to a registration layout whose
 * confirm handler looks up the account for a new phrase, saves the same three entries and shows a
 * confirmation layout. Both paths end by starting MainActivity with the clear phrase, account
 * number and PIN in the extras.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace blockchain
{
    [Activity(Label = "@string/linkAccount", Theme = "@style/Theme.SETUPSCREEN")]
    public class LinkAccountActivity : Activity
    {
        /// <summary>
        /// Prefix joined to the clear PIN before it is hashed into the T0 entry that
        /// KeypadActivity's authentication reads.
        /// </summary>
        const string PIN_SURFIX = "IL0v3V00n~";
        const int GET_ACCT_INFO_BY_PIN = 0;
        const int FIRST_TIME_PIN_SETUP = 1;
        const int VALIDATE_PIN = 3;
        /// <summary>
        /// Storage keys shared with KeypadActivity: T0 holds the PIN hash, T1 the encrypted secret
        /// phrase and T2 the encrypted account number.
        /// </summary>
        const string SHA_PIN_SET = "T0";
        const string SECRET_PHRASE_SET = "T1";
        const string ACCOUNT_NO_SET = "T2";

        EditText txtLinkAccountAccountNo;
        EditText txtLinkAccountSecretPhrase;
        Button btn_LinkAccountSave;
        Button btn_LinkAccountRetrieve;
        Button btn_LinkAccountCreateNew;
        TextView textViewIntro;
        appHelper apphelper = new appHelper();
        /// <summary>
        /// Clear PIN from the intent; it feeds every hash and encryption here and is passed on to
        /// MainActivity.
        /// </summary>
        string _ClearText_Pin = "";
        string _ClearText_SecretPhrase = "";
        string _ClearText_AcctNo = "";

        string _SHAPin = "";
        string _caller = "";
        string _action = "";

        /// <summary>
        /// Phrase and account number accepted by Retrieve or the confirm handler; Save and Start
        /// Wallet read these fields, so they stay empty until one of those handlers succeeds.
        /// </summary>
        string _linkAccountSecretPhrase = "";
        string _linkAccountAccountNo = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // SetupPinActivity supplies pin, action and caller; the phrase and account number
            // extras fall back to empty strings when absent.
            _ClearText_Pin = Intent.Extras.GetString("pin") ?? "";
            _caller = Intent.Extras.GetString("caller") ?? "";
            _action = Intent.Extras.GetString("action") ?? "";
            _ClearText_SecretPhrase = Intent.Extras.GetString("secretPhrase") ?? "";
            _ClearText_AcctNo = Intent.Extras.GetString("accountNo") ?? "";

            SetContentView(Resource.Layout.LinkSetting);
            textViewIntro = FindViewById<TextView>(Resource.Id.textView_linkAccountIntro);
            txtLinkAccountAccountNo = FindViewById<EditText>(Resource.Id.txt_LinkAccountAccountNo);
            txtLinkAccountSecretPhrase = FindViewById<EditText>(Resource.Id.txt_LinkAccountSecretPhrase);
            txtLinkAccountSecretPhrase.Text = "";
            txtLinkAccountAccountNo.Text = "";
            btn_LinkAccountRetrieve = FindViewById<Button>(Resource.Id.btn_LinkAccountRetrieve);
            btn_LinkAccountRetrieve.Click += btn_LinkAccountRetrieve_Click;

            btn_LinkAccountCreateNew = FindViewById<Button>(Resource.Id.btn_LinkAccountCreateNew);
            btn_LinkAccountCreateNew.Click += createNewAccount_Click;

            btn_LinkAccountSave = FindViewById<Button>(Resource.Id.btn_LinkAccountSave);
            btn_LinkAccountSave.Click += btn_LinkAccountSave_Click;
            // Save stays hidden and disabled until Retrieve confirms that the phrase belongs to
            // the typed account number.
            btn_LinkAccountSave.Enabled = false;
            btn_LinkAccountSave.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Replaces the registration layout with the confirmation layout, so its views are looked
        /// up again and the Start Wallet button is wired here rather than in OnCreate.
        /// </summary>
        private void displayNewAccount(string accountNo, string pin, string secretPhrase)
        {
            SetContentView(Resource.Layout.ConfirmAcct);
            TextView textView_ConfirmAcct_Intro = FindViewById<TextView>(Resource.Id.textView_linkAccountIntro);
            EditText txt_ConfirmAcct_accountNumber = FindViewById<EditText>(Resource.Id.txt_ConfirmAcct_accountNumber);
            EditText txtLinkAccountAccountNo = FindViewById<EditText>(Resource.Id.txt_LinkAccountAccountNo);
            EditText txt_ConfirmAcct_secretPhrase = FindViewById<EditText>(Resource.Id.txt_LinkAccountSecretPhrase);
            Button btn_Start_Wallet = FindViewById<Button>(Resource.Id.btn_Start_Wallet);
            btn_Start_Wallet.Click += btn_Start_Wallet_Click;

            txt_ConfirmAcct_accountNumber.Text = pin;
            txtLinkAccountAccountNo.Text = accountNo;
            txt_ConfirmAcct_secretPhrase.Text = secretPhrase;
        }

        /// <summary>
        /// Runs after the confirm handler has already saved the new account, so it only starts
        /// MainActivity with the same extras Save sends.
        /// </summary>
        private void btn_Start_Wallet_Click(object sender, EventArgs e)
        {
            Intent mainactivity = new Intent(this, typeof(MainActivity));
            mainactivity.PutExtra("secretPhrase", _linkAccountSecretPhrase);
            mainactivity.PutExtra("accountNo", _linkAccountAccountNo);
            mainactivity.PutExtra("caller", "LinkAccountActivity");
            mainactivity.PutExtra("action", "ShowBalance");
            mainactivity.PutExtra("pin", _ClearText_Pin);
            StartActivity(mainactivity);
            Finish();
        }

        /// <summary>
        /// Writes the three entries with the clear PIN, then hides Save and hands off to
        /// MainActivity; the account number and phrase come from the fields set by Retrieve, not
        /// from the text boxes, so edits made after Retrieve are not saved.
        /// </summary>
        private void btn_LinkAccountSave_Click(object sender, EventArgs e)
        {
            //Perform Save Action

            var shaPin = security.SHA512StringHash(PIN_SURFIX + _ClearText_Pin);

            // Only the hash of the PIN is stored, while the phrase and account number are stored
            // encrypted with the clear PIN.
            apphelper.saveset(SHA_PIN_SET, shaPin);

            var encryptedSecretPhrase = security.getEncryptedSecredPhrase(_linkAccountSecretPhrase, _ClearText_Pin);
            apphelper.saveset(SECRET_PHRASE_SET, encryptedSecretPhrase);
            var encryptedAcctNo = security.getEncryptedAcctNo(_linkAccountAccountNo, _ClearText_Pin);
            apphelper.saveset(ACCOUNT_NO_SET, encryptedAcctNo);

            Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.walletsaved), ToastLength.Short);
            toast.SetGravity(GravityFlags.Top, 0, 0);
            toast.Show();

            btn_LinkAccountSave.Enabled = false;
            btn_LinkAccountSave.Visibility = ViewStates.Invisible;

            Intent mainactivity = new Intent(this, typeof(MainActivity));
            mainactivity.PutExtra("secretPhrase", _linkAccountSecretPhrase);
            mainactivity.PutExtra("accountNo", _linkAccountAccountNo);
            mainactivity.PutExtra("caller", "LinkAccountActivity");
            mainactivity.PutExtra("action", "ShowBalance");
            mainactivity.PutExtra("pin", _ClearText_Pin);
            StartActivity(mainactivity);
            Finish();
        }

        /// <summary>
        /// Async void lets the network lookup be awaited from a click handler. A network exception
        /// becomes an accountDTO whose accountRS is Error and whose description is the network
        /// message, so the comparison below falls through to the error toast.
        /// </summary>
        private async void btn_LinkAccountRetrieve_Click(object sender, EventArgs e)
        {
            if (validateSecretPhrase(txtLinkAccountSecretPhrase.Text.Trim()))
            {
                //set account no
                money mon = new money();
                accountDTO account;
                try
                {
                    account = await mon.getAccountId(txtLinkAccountSecretPhrase.Text.Trim());
                }
                catch (Exception)
                {
                    account = new accountDTO { accountRS = "Error", description = Resources.GetText(Resource.String.networkNotFound) };
                }

                // Import succeeds only when the account looked up from the phrase equals the typed
                // account number after trimming; both values are then kept for Save and the other
                // buttons are hidden.
                if (account.accountRS == txtLinkAccountAccountNo.Text.Trim())
                {
                    textViewIntro.Text = Resources.GetText(Resource.String.importedtext);

                    _linkAccountSecretPhrase = txtLinkAccountSecretPhrase.Text.Trim();
                    _linkAccountAccountNo = txtLinkAccountAccountNo.Text.Trim();

                    btn_LinkAccountSave.Enabled = true;
                    btn_LinkAccountSave.Visibility = ViewStates.Visible;
                    btn_LinkAccountCreateNew.Visibility = ViewStates.Invisible;
                    btn_LinkAccountRetrieve.Visibility = ViewStates.Invisible;

                } else
                {
                    // A failed lookup shows its own description; any other mismatch means the
                    // phrase and the account number do not belong together.
                    if (account.accountRS == "Error")
                    {
                        Toast toastErr = Toast.MakeText(this, account.description, ToastLength.Short);
                        toastErr.SetGravity(GravityFlags.Top, 0, 0);
                        toastErr.Show();
                    } else
                    {
                        Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.wrongsecretphrase), ToastLength.Short);
                        toast.SetGravity(GravityFlags.Top, 0, 0);
                        toast.Show();
                    }
                    
                }
            } 
        }

        /// <summary>
        /// Handles the registration layout. The views are looked up locally because SetContentView
        /// replaced the layout, which leaves the txtLinkAccountSecretPhrase field pointing at a
        /// view from the earlier layout; the local variable hides that field.
        /// </summary>
        private async void btn_ConfirmSecretPhrase_Click(object sender, EventArgs e)
        {
            EditText txtLinkAccountSecretPhrase;
            EditText txt_ConfirmAcct_secretPhrase;

            txtLinkAccountSecretPhrase = this.FindViewById<EditText>(Resource.Id.txt_LinkAccountSecretPhrase);
            txt_ConfirmAcct_secretPhrase = this.FindViewById<EditText>(Resource.Id.txt_ConfirmAcct_secretPhrase);

            //Perform Save Action
            var secretPhrase = txtLinkAccountSecretPhrase.Text.Trim();
            var confirmSecretPhrase = txt_ConfirmAcct_secretPhrase.Text;
            if (validateSecretPhrase(txtLinkAccountSecretPhrase.Text))
            {
                // Both copies are compared after trimming, so surrounding spaces in either box do
                // not cause a mismatch.
                if (secretPhrase.Trim() == confirmSecretPhrase.Trim())
                {
                    //set account no
                    money mon = new money();
                    accountDTO account;
                    try
                    {
                        account = await mon.getAccountId(secretPhrase);
                    }
                    catch (Exception)
                    {
                        // Unlike Retrieve, a failed lookup here carries no description and shows
                        // the account-creation error instead.
                        account = new accountDTO { accountRS = "Error" };
                    }

                    // An empty account number ends the handler with no message and nothing saved.
                    if (account.accountRS != "")
                    {
                        if (account.accountRS == "Error")
                        {
                            Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.error_create_new_account), ToastLength.Short);
                            toast.SetGravity(GravityFlags.Top, 0, 0);
                            toast.Show();
                        }
                        else
                        {
                            _linkAccountAccountNo = account.accountRS;
                            _linkAccountSecretPhrase = secretPhrase;
                            //add pin layer safety


                            var shaPin = security.SHA512StringHash(PIN_SURFIX + _ClearText_Pin);

                            // Same hash and encryption steps as Save, done before the confirmation
                            // layout is shown, so the wallet is stored even if Start Wallet is
                            // never pressed.
                            apphelper.saveset(SHA_PIN_SET, shaPin);

                            var encryptedSecretPhrase = security.getEncryptedSecredPhrase(secretPhrase, _ClearText_Pin);
                            apphelper.saveset(SECRET_PHRASE_SET, encryptedSecretPhrase);
                            var encryptedAcctNo = security.getEncryptedAcctNo(account.accountRS, _ClearText_Pin);
                            apphelper.saveset(ACCOUNT_NO_SET, encryptedAcctNo);

                            displayNewAccount(account.accountRS, _ClearText_Pin, secretPhrase);
                        }
                    }

                } else
                {
                    // A mismatch clears only the confirmation box, whereas a phrase that fails
                    // validation clears both boxes.
                    txt_ConfirmAcct_secretPhrase.Text = "";
                    Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.secretphrasenotmatch), ToastLength.Short);
                    toast.SetGravity(GravityFlags.Top, 0, 0);
                    toast.Show();
                }

            } else
            {
                txtLinkAccountSecretPhrase.Text = "";
                txt_ConfirmAcct_secretPhrase.Text = "";
                Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.wrongsecretphrase), ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
            }
        }

        /// <summary>
        /// Swaps to the registration layout and wires its confirm button, which is the only handler
        /// attached to that layout.
        /// </summary>
        private void createNewAccount_Click(object sender, EventArgs e)
        {
            SetContentView(Resource.Layout.RegisterSecretPhraseLocalActivity);
            Button btn_ConfirmSecretPhrase = FindViewById<Button>(Resource.Id.btn_ConfirmSecretPhrase);
            btn_ConfirmSecretPhrase.Click += btn_ConfirmSecretPhrase_Click;
        }

        /// <summary>
        /// Trims before counting, so padding does not help reach the minimum: a 34-character phrase
        /// with spaces around it is still rejected with a toast and false.
        /// </summary>
        private bool validateSecretPhrase(string secretPhrase)
        {
            if (secretPhrase.Trim().Length < 35)
            {
                Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.nouppercase), ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return false;
            }
            return true;
        }

        private bool validateAccountNo(string accountNo)
        {
            if (accountNo.Trim().Length < 24)
            {
                Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.invalidAccountNumber), ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return false;
            }
            return true;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        private Intent getCallerIntent(string caller)
        {

            Intent callerIntent = null;
            switch (caller)
            {
                case "MainActivity":
                    callerIntent = new Intent(this, typeof(MainActivity));
                    break;
                case "SetupPinActivity":
                    callerIntent = new Intent(this, typeof(SetupPinActivity));
                    break;
            }
            return callerIntent;
        }

    }

}
