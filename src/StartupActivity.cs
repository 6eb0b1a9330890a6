/*
 * Decides at launch whether the app needs first-time setup or PIN entry, and routes to the main
 * screen. On start it looks for a stored value under SHA_PIN_SET. If there is none, it records an
 * expiry setting, opens SetupPinActivity and closes itself. Otherwise it asks KeypadActivity for a
 * PIN and waits for the result. OnActivityResult uses that PIN to recover the secret phrase and
 * account number from stored values, and launchDefaultScreen checks expiry and payment before
 * opening MainActivity with them as extras.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using System.Security;
using System.Security.Cryptography;

using System.IO;

namespace blockchain
{
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class StartupActivity : Activity
    {
        /// <summary>
        /// Request codes that OnActivityResult compares with requestCode to pick which result
        /// handler runs.
        /// </summary>
        const int GET_ACCT_INFO_BY_PIN = 0;
        const int FIRST_TIME_PIN_SETUP = 1;
        const int VALIDATE_PIN = 3;
        const int SHOW_ACCOUNT_BALANCE = 4;

        /// <summary>
        /// Keys passed to apphelper.saveset and retrieveset; the values under T1 and T2 are turned
        /// into clear text by the security helpers together with the PIN.
        /// </summary>
        const string SHA_PIN_SET = "T0";
        const string SECRET_PHRASE_SET = "T1";
        const string ACCOUNT_NO_SET = "T2";

        /// <summary>
        /// Clear-text values held between the keypad result and launchDefaultScreen; they start
        /// empty.
        /// </summary>
        string _ClearText_Pin = "";
        string _ClearText_SecretPhrase = "";
        string _ClearText_AcctNo = "";
        appHelper apphelper = new appHelper();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            // An empty or missing stored PIN value marks a first run.
            if (string.IsNullOrEmpty(apphelper.retrieveset(SHA_PIN_SET)))
            {
                //set expiry from today
                if (setting.app_never_expired) {
                    // The expiry record is written only on this first-run branch, and
                    // setting.app_never_expired picks which kind.
                    apphelper.save_neverExpiredDate();
                } else
                {
                    apphelper.save_expiryDate();
                }
                
                //no pin and Secret phrase recorded before

                Intent pinSetupIntent = new Intent(this, typeof(SetupPinActivity));
                pinSetupIntent.PutExtra("action", "firstTimeSetup");
                pinSetupIntent.PutExtra("caller", "StartupActivity");
                StartActivity(pinSetupIntent);
                // Finish closes this screen so back navigation does not return to it, and the
                // return skips the keypad branch.
                Finish();
                return;
            }
            else
            {
                Intent scanSecretPhraseIntent = new Intent(this, typeof(KeypadActivity));
                scanSecretPhraseIntent.PutExtra("action", "validatepin");
                scanSecretPhraseIntent.PutExtra("caller", "StartupActivity");
                // The entered PIN comes back through OnActivityResult under VALIDATE_PIN.
                StartActivityForResult(scanSecretPhraseIntent, VALIDATE_PIN);
            }
        }

        /// <summary>
        /// Declared async void, so callers do not wait for it; the outcome shows only as
        /// MainActivity starting or an expired dialog appearing.
        /// </summary>
        private async void launchDefaultScreen(string accountNo, string secretPhrase, string pin)
        {

            Boolean canLaunch = true;
            //check the isExpired
            money mon = new money();

            // When the app never expires, canLaunch is false and MainActivity opens at once.
            // Otherwise canLaunch takes isExpired(): false also opens MainActivity directly, and
            // true leads to the payment check.
            if (setting.app_never_expired)
            {
                canLaunch = false;
            } else
            {
                canLaunch = apphelper.isExpired();
            }
            
            if (canLaunch == false)
            {
                Intent mainactivity = new Intent(this, typeof(MainActivity));
                mainactivity.PutExtra("secretPhrase", secretPhrase);
                mainactivity.PutExtra("accountNo", accountNo);
                mainactivity.PutExtra("pin", pin);
                mainactivity.PutExtra("caller", "StartupActivity");
                mainactivity.PutExtra("action", "ShowBalance");
                StartActivity(mainactivity);
                Finish();

            }
            else if (canLaunch == true)
            {
                // Awaits a payment check for this account; if it is true, the never-expired date
                // is saved before MainActivity opens.
                var _isPaid = await mon.appIsPaid(accountNo);
                if (_isPaid)
                {
                    //if paid, mark the app as never expiring
                    apphelper.save_neverExpiredDate();
                    Intent mainactivity = new Intent(this, typeof(MainActivity));
                    mainactivity.PutExtra("secretPhrase", secretPhrase);
                    mainactivity.PutExtra("accountNo", accountNo);
                    mainactivity.PutExtra("pin", pin);
                    mainactivity.PutExtra("caller", "StartupActivity");
                    mainactivity.PutExtra("action", "ShowBalance");
                    StartActivity(mainactivity);
                    Finish();
                }
                else
                {
                    // Unpaid and expired: shows the expired message, and OK finishes this activity
                    // without opening any other screen.
                    AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                    dialog.SetMessage(Resources.GetText(Resource.String.expired));
                    dialog.SetNeutralButton(Resources.GetText(Resource.String.ok), delegate
                    {
                        Finish();
                    });
                    dialog.Create().Show();
                }
            }
        }


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == GET_ACCT_INFO_BY_PIN)
            {
                if (resultCode == Result.Ok)
                {
                    _ClearText_SecretPhrase = data.GetStringExtra("secretPhrase");
                    _ClearText_AcctNo = data.GetStringExtra("accountNo");

                    // _ClearText_Pin is passed as the field currently holds it, which is empty
                    // unless an earlier VALIDATE_PIN result set it.
                    launchDefaultScreen(_ClearText_AcctNo, _ClearText_SecretPhrase, _ClearText_Pin);

                }
            }
            if (requestCode == FIRST_TIME_PIN_SETUP)
            {
                if (resultCode == Result.Ok)
                {
                    //pin setup
                    var shaPin = data.GetStringExtra("SHAPin");

                    // Stores the value returned as SHAPin under SHA_PIN_SET, the key OnCreate
                    // checks on the next start.
                    apphelper.saveset(SHA_PIN_SET, shaPin);
                }
            }
            if (requestCode == VALIDATE_PIN)
            {
                if (resultCode == Result.Ok)
                {
                    _ClearText_Pin = data.GetStringExtra("pin");
                    // Both lookups need the PIN entered above, so _ClearText_Pin must be assigned
                    // before these two lines run.
                    _ClearText_SecretPhrase = security.getSecretPhrase(apphelper.retrieveset(SECRET_PHRASE_SET), _ClearText_Pin);
                    _ClearText_AcctNo = security.getAcctNo(apphelper.retrieveset(ACCOUNT_NO_SET), _ClearText_Pin);
                    launchDefaultScreen(_ClearText_AcctNo, _ClearText_SecretPhrase, _ClearText_Pin);
                }
            }
        }

    }

}
