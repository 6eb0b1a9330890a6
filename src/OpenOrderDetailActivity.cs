/*
 * Shows one of the account's open orders and lets the user cancel it after entering the pin again.
 * Display values arrive already formatted in the intent extras. The order id, its type, the pin
 * and the secret phrase are kept in fields for the cancel. The cancel button starts KeypadActivity
 * for a result, and OnActivityResult sends the cancel through money.cancelOrder only when the
 * keypad returns Ok with the same pin this screen received.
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
    [Activity(Label = "@string/openOrderDetail")]
    public class OpenOrderDetailActivity : Activity
    {
        string _order = "";
        string _orderType = "";
        string _pin = "";
        string _secretPhrase = "";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OpenOrderDetail);

            _order = Intent.Extras.GetString("order") ?? "";
            // The raw type passed to cancelOrder, where sell or ask cancels an ask order and
            // anything else a bid order; orderTypeDesc below is only the text shown.
            _orderType = Intent.Extras.GetString("orderType") ?? "";
            _pin = Intent.Extras.GetString("pin") ?? "";
            _secretPhrase = Intent.Extras.GetString("secretPhrase") ?? "";

            FindViewById<TextView>(Resource.Id.txtOrder).Text = _order;
            FindViewById<TextView>(Resource.Id.txtOrderType).Text = Intent.Extras.GetString("orderTypeDesc") ?? "";
            FindViewById<TextView>(Resource.Id.txtAssetName).Text = Intent.Extras.GetString("assetName") ?? "";
            FindViewById<TextView>(Resource.Id.txtQuantity).Text = Intent.Extras.GetString("quantity") ?? "";
            FindViewById<TextView>(Resource.Id.txtPrice).Text = Intent.Extras.GetString("price") ?? "";
            FindViewById<TextView>(Resource.Id.txtTotalAmt).Text = Intent.Extras.GetString("totalAmt") ?? "";
            FindViewById<TextView>(Resource.Id.txtAccountRS).Text = Intent.Extras.GetString("accountRS") ?? "";

            Button btnCancelOrder = FindViewById<Button>(Resource.Id.btnCancelOrder);
            btnCancelOrder.Click += btnCancelOrder_Click;
        }

        private void btnCancelOrder_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(KeypadActivity));
            intent.PutExtra("action", "validatepin");
            intent.PutExtra("caller", "OpenOrderDetailActivity");
            StartActivityForResult(intent, constant.VALIDATE_PIN);
        }

        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The result code is tested before data is read, so a cancelled keypad that returns no
            // intent exits here without touching it.
            if (requestCode != constant.VALIDATE_PIN || resultCode != Result.Ok || data.GetStringExtra("pin") != _pin)
            {
                return;
            }

            CancelOrderDTO result;
            try
            {
                result = await new money().cancelOrder(_order, _orderType, _secretPhrase);
            }
            catch (Exception)
            {
                // Any failure of the request or of reading its answer is reported as a missing
                // network.
                displayMsg(Resources.GetText(Resource.String.networkNotFound));
                return;
            }

            // A node error keeps the screen open and shows the node's text.
            if (!string.IsNullOrEmpty(result.errorDescription))
            {
                displayMsg(result.errorDescription);
                return;
            }
            displayMsg(Resources.GetText(Resource.String.cancelOrderSuccess));
            // Only a successful cancel closes the screen.
            Finish();
        }

        private void displayMsg(string message)
        {
            Toast toast = Toast.MakeText(this, message, ToastLength.Long);
            toast.SetGravity(GravityFlags.Top, 0, 0);
            toast.Show();
        }
    }
}
