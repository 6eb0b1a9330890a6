/*
 * Collects an eight-digit PIN from on-screen number keys and hands it back to the activity that
 * started this one, in the way set by the action passed in the intent extras. OnCreate reads the
 * action and caller names, then setupKeypad wires each digit key to addPin, the delete key to
 * delPin and the OK key to submitPin. The PIN is built up in _pin and mirrored into pinDisplay,
 * and reaching the minimum length submits it without pressing OK. Depending on the action,
 * submitPin checks the PIN against the stored hash, returns it as typed, or uses it to read back
 * the stored secret phrase and account number, then sets the result and finishes.
 */
using System;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace blockchain
{
    [Activity(Label = "@string/keypad")]
    public class KeypadActivity : Activity
    {
        /// <summary>
        /// Both the length check in submitPin and the automatic submit in addPin use this value, so
        /// the PIN is submitted as soon as its eighth digit is entered.
        /// </summary>
        const int MIN_PIN_SIZE = 8;
        /// <summary>
        /// Storage key of the PIN hash, the same key LinkAccountActivity writes the hash under.
        /// </summary>
        const string SHA_PIN_SET = "T0";
        EditText pinDisplay;
        string _pin = "";
        string _SHAPin = "";
        string _action = "";
        string _caller = "";
        appHelper apphelper = new appHelper();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Keypad);

            // Intent.Extras is read directly, so the starting intent must carry extras; a missing
            // action or caller becomes an empty string, which matches no case in getCallerIntent
            // or submitPin.
            _action = Intent.Extras.GetString("action") ?? "";
            _caller = Intent.Extras.GetString("caller") ?? "";
            _SHAPin = Intent.Extras.GetString("SHAPin") ?? "";
            setupKeypad();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }


        private void setupKeypad()
        {
            pinDisplay = FindViewById<EditText>(Resource.Id.pinTxt); 
            pinDisplay.Text = "";

            Button key0 = FindViewById<Button>(Resource.Id.key0);
            key0.Click += delegate (Object e, EventArgs h)
            {
                addPin("0");
            };
            Button key1 = FindViewById<Button>(Resource.Id.key1);
            key1.Click += delegate (Object e, EventArgs h)
            {
                addPin("1");
            };


            Button key2 = FindViewById<Button>(Resource.Id.key2);
            key2.Click += delegate (Object e, EventArgs h)
            {
                addPin("2");
            };

            Button key3 = FindViewById<Button>(Resource.Id.key3);
            key3.Click += delegate (Object e, EventArgs h)
            {
                addPin("3");
            };


            Button key4 = FindViewById<Button>(Resource.Id.key4);
            key4.Click += delegate (Object e, EventArgs h)
            {
                addPin("4");
            };

            Button key5 = FindViewById<Button>(Resource.Id.key5);
            key5.Click += delegate (Object e, EventArgs h)
            {
                addPin("5");
            };

            Button key6 = FindViewById<Button>(Resource.Id.key6);
            key6.Click += delegate (Object e, EventArgs h)
            {
                addPin("6");
            };

            Button key7 = FindViewById<Button>(Resource.Id.key7);
            key7.Click += delegate (Object e, EventArgs h)
            {
                addPin("7");
            };

            Button key8 = FindViewById<Button>(Resource.Id.key8);
            key8.Click += delegate (Object e, EventArgs h)
            {
                
    			addPin("8");
            };

            Button key9 = FindViewById<Button>(Resource.Id.key9);
            key9.Click += delegate (Object e, EventArgs h)
            {
                addPin("9");
            };

            Button keyBack = FindViewById<Button>(Resource.Id.keyDel);
            keyBack.Click += delegate (Object e, EventArgs h)
            {
                delPin();
            };

            Button ok = FindViewById<Button>(Resource.Id.OkPin);
            ok.Click += delegate (Object e, EventArgs h)
            {
                submitPin();
            };
        }

        /// <summary>
        /// Maps the caller name from the extras to an intent for that class, and any name not
        /// listed, including an empty one, yields null. The intent is only handed to SetResult as
        /// result data, so nothing is started with it.
        /// </summary>
        private Intent getCallerIntent(string caller)
        {

            Intent callerIntent = null;
            switch (caller)
            {
                case "MainActivity":
                    callerIntent = new Intent(this, typeof(MainActivity));
                    break;
                case "StartupActivity":
                    callerIntent = new Intent(this, typeof(StartupActivity));
                    break;
                case "AccountTransferFragment":
                    callerIntent = new Intent(this, typeof(AccountTransferFragment));
                    break;
                case "BuyOrderFragment":
                    callerIntent = new Intent(this, typeof(BuyOrderFragment));
                    break;
                case "SellOrderFragment":
                    callerIntent = new Intent(this, typeof(SellOrderFragment));
                    break;
                case "OpenOrderDetailActivity":
                    callerIntent = new Intent(this, typeof(OpenOrderDetailActivity));
                    break;
            }
            return callerIntent;
        }

        /// <summary>
        /// Rejects a PIN shorter than MIN_PIN_SIZE with a toast and keeps the typed digits;
        /// otherwise the action decides the result. For example, seven digits and OK show the
        /// short-PIN message, while typing an eighth digit reaches the else branch through addPin.
        /// </summary>
        private void submitPin()
        {
            if (_pin.Length < MIN_PIN_SIZE)
            {
                Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.smallpin), ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
            }
            else
            {
                Intent callerIntent = getCallerIntent(_caller);
                switch (_action)
                {
                    case "validatepin":
                        // On a match the clear PIN goes back to the caller; on a mismatch the
                        // digits are cleared so the next attempt starts from an empty display.
                        if (authentication(_pin))
                        {
                            callerIntent.PutExtra("pin", _pin);
                            SetResult(Result.Ok, callerIntent);
                            Finish();
                        }
                        else
                        {
                            Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.wrongpin), ToastLength.Short);
                            toast.SetGravity(GravityFlags.Top, 0, 0);
                            toast.Show();
                            _pin = "";

                            pinDisplay.Text = _pin;

                        }
                        return;
                    // Returns the PIN without checking it against the stored hash.
                    case "readPin":
                        callerIntent.PutExtra("pin", _pin);
                        SetResult(Result.Ok, callerIntent);
                        Finish();
                        return;
                    case "getSecretPhrase":

                        // Reads the entries LinkAccountActivity saves under T1 and T2 and passes
                        // each, together with the typed PIN, to security to obtain the secret
                        // phrase and account number for the caller.
                        var secretPhrase = security.getSecretPhrase(apphelper.retrieveset("T1"), _pin);
                        callerIntent.PutExtra("secretPhrase", secretPhrase);
                        var acctNo = security.getAcctNo(apphelper.retrieveset("T2"), _pin);
                        callerIntent.PutExtra("accountNo", acctNo);

                        SetResult(Result.Ok, callerIntent);
                        Finish();
                        return;

                }
            }

        }


        /// <summary>
        /// Passes the stored T0 value and the typed PIN to security.authentication;
        /// LinkAccountActivity writes that value as a SHA-512 hash of a fixed prefix joined to the
        /// PIN.
        /// </summary>
        private bool authentication(string pin)
        {
            return security.authentication(apphelper.retrieveset(SHA_PIN_SET), pin);
          
        }

        /// <summary>
        /// Drops the last digit, so 12345 becomes 1234; on an empty PIN it does nothing, which
        /// keeps Substring from getting a negative length.
        /// </summary>
        private void delPin()
        {
            if (_pin.Length > 0)
            {
                _pin = _pin.Substring(0, _pin.Length - 1);
                
                pinDisplay.Enabled = false;
                pinDisplay.Text = _pin;
            }
        }

        private void addPin(string pin)
        {
            // Keeping the field disabled means its text changes only through addPin and delPin and
            // stays equal to _pin.
            pinDisplay.Enabled = false;
            _pin = _pin + pin;
            
            pinDisplay.Text = _pin;
            // Submits automatically once the PIN reaches the minimum length, so pressing OK after
            // fewer digits only shows the short-PIN message.
            if (_pin.Length >= MIN_PIN_SIZE)
            {
                submitPin();
            }
        }
    }
}
