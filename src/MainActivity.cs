/*
 * Hub screen for a signed-in account: it keeps the pin, secret phrase, account number, caller and
 * action it received at start and hands them on. Each feature button creates a new fragment, gives
 * it these values in an argument bundle and swaps it into the single fragment container. The
 * transaction list opens its own activity instead. Fragments can show, hide and set the shared
 * progress bar through the two progressUpdate overloads.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace blockchain
{
    [Activity(Label = "@string/app_name")]
    public class MainActivity : Android.Support.V4.App.FragmentActivity
    {
        /// <summary>
        /// Start-up values, empty when the intent lacks them; they are only passed on to fragments
        /// and activities.
        /// </summary>
        string _pin = "";
        string _secretPhrase = "";
        string _accountNo = "";
        string _caller = "";
        string _action = "";
        ProgressBar _progressBar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Intent.Extras is used without a check, so the starting intent must carry extras.
            _pin = Intent.Extras.GetString("pin") ?? "";
            _secretPhrase = Intent.Extras.GetString("secretPhrase") ?? "";
            _accountNo = Intent.Extras.GetString("accountNo") ?? "";
            _caller = Intent.Extras.GetString("caller") ?? "";
            _action = Intent.Extras.GetString("action") ?? "";

            SetContentView(Resource.Layout.Main);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            // The progress bar starts hidden until a fragment asks for it.
            progressUpdate(false);

            FindViewById<Button>(Resource.Id.btnAccountAsset).Click += delegate (object sender, EventArgs e)
            {
                // Like every button below, this builds a fresh fragment per click, so nothing is
                // kept from an earlier visit to the same screen.
                showFragment(new AccountAssetFragment());
            };
            FindViewById<Button>(Resource.Id.btnAccountTransaction).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new AccountTransactionFragment());
            };
            FindViewById<Button>(Resource.Id.btnAccountTransfer).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new AccountTransferFragment());
            };
            FindViewById<Button>(Resource.Id.btnAssetTransfer).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new AssetTransferFragment());
            };
            FindViewById<Button>(Resource.Id.btnSingleAssetTransfer).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new SingleAssetTransferFragment());
            };
            FindViewById<Button>(Resource.Id.btnBuyOrder).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new BuyOrderFragment());
            };
            FindViewById<Button>(Resource.Id.btnSellOrder).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new SellOrderFragment());
            };
            FindViewById<Button>(Resource.Id.btnOpenOrder).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new OpenOrderFragment());
            };
            FindViewById<Button>(Resource.Id.btnTradeHistory).Click += delegate (object sender, EventArgs e)
            {
                showFragment(new TradeHistoryFragment());
            };
            FindViewById<Button>(Resource.Id.btnListTransaction).Click += btnListTransaction_Click;

            // With action ShowBalance the asset view opens at once, after every button is wired.
            if (_action == "ShowBalance")
            {
                showFragment(new AccountAssetFragment());
            }
        }

        /// <summary>
        /// Only sets the value; the bar stays hidden unless progressUpdate(true) was called.
        /// </summary>
        public void progressUpdate(int progress)
        {
            _progressBar.Progress = progress;
        }

        public void progressUpdate(bool show)
        {
            // Gone also frees the bar's space in the layout.
            _progressBar.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        private void showFragment(Android.Support.V4.App.Fragment fragment)
        {
            Bundle bundle = new Bundle();
            bundle.PutString("accountNo", _accountNo);
            bundle.PutString("pin", _pin);
            bundle.PutString("secretPhrase", _secretPhrase);
            // Fragments always see MainActivity as caller, while the transaction list gets the
            // original caller.
            bundle.PutString("caller", "MainActivity");
            bundle.PutString("defaultAsset", setting.default_asset);
            fragment.Arguments = bundle;

            // Replace drops the previous fragment. The transaction is not added to the back stack,
            // so Back leaves the activity instead of returning to that fragment.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, fragment).Commit();
        }

        private void btnListTransaction_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ListTransactionActivity));
            intent.PutExtra("secretPhrase", _secretPhrase);
            intent.PutExtra("accountNo", _accountNo);
            intent.PutExtra("pin", _pin);
            intent.PutExtra("caller", _caller);
            intent.PutExtra("action", _action);
            StartActivity(intent);
        }
    }
}
