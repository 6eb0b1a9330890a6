/*
 * Asks for a new PIN twice and, once both entries agree and are long enough, passes it on to
 * LinkAccountActivity. OnCreate reads the action and caller extras, then wires the OK button to
 * validatePin with both entries trimmed.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace blockchain
{
    [Activity(Label = "@string/setupPin", Theme = "@style/Theme.SETUPSCREEN")]
    public class SetupPinActivity : Activity
    {
        const int MIN_PIN_SIZE = 8;
        string _action = "";
        string _caller = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _action = Intent.Extras.GetString("action") ?? "";
            _caller = Intent.Extras.GetString("caller") ?? "";
            SetContentView(Resource.Layout.SetupPin);
            EditText txtNewPin = FindViewById<EditText>(Resource.Id.txtNewPin);
            EditText txtConfirmNewPin = FindViewById<EditText>(Resource.Id.txtConfirmNewPin);

            Button btnOk = FindViewById<Button>(Resource.Id.btnOk);
            btnOk.Click += delegate (Object e, EventArgs h)
            {
                validatePin(txtNewPin.Text.Trim(), txtConfirmNewPin.Text.Trim());
            };
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Checks length first, then equality. For example, 1234567 fails the length check, and
        /// 12345678 with 12345679 fails the match, while 12345678 twice with action firstTimeSetup
        /// starts LinkAccountActivity and finishes this activity.
        /// </summary>
        private void validatePin(String pin, String confirmPin)
        {
            if (pin.Length < MIN_PIN_SIZE)
            {
                Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.smallpin), ToastLength.Short);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
            }
            else
            {
                if (pin.Trim() != confirmPin.Trim())
                {
                    Toast toast = Toast.MakeText(this, Resources.GetText(Resource.String.wrongpin), ToastLength.Short);
                    toast.SetGravity(GravityFlags.Top, 0, 0);
                    toast.Show();
                }
                else
                {
                    // Only the firstTimeSetup action is handled; for any other action a valid PIN
                    // leaves this screen open with nothing started.
                    Intent callerIntent = new Intent(this, typeof(LinkAccountActivity));
                    switch (_action)
                    {
                        case "firstTimeSetup":
                            // The clear PIN travels in the extras because LinkAccountActivity
                            // hashes it and uses it to encrypt the wallet data it stores.
                            callerIntent.PutExtra("pin", pin);
                            callerIntent.PutExtra("action", "LinkAccount");
                            callerIntent.PutExtra("caller", "SetupPinActivity");
                            StartActivity(callerIntent);
                            Finish();
                            break;
                    }
                }
            }
        }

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
            }
            return callerIntent;
        }
    }
}
