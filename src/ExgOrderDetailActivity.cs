/*
 * Shows the fields of one exchange order, all read from the starting intent's extras. Plain texts
 * are copied as they are, displayHelper turns quantity, price and fee from integer strings into
 * display amounts, and it formats the two timestamps as dates.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace blockchain
{
    [Activity(Label = "@string/orderDetail")]
    public class ExgOrderDetailActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ExgOrderDetail);

            // The asset's decimal places, used for quantity and price; without this extra the
            // native currency's setting.default_decimal applies.
            int decimals = Intent.GetIntExtra("decimals", setting.default_decimal);
            string quantityQNT = Intent.GetStringExtra("quantityQNT") ?? "";
            string priceNQT = Intent.GetStringExtra("priceNQT") ?? "";
            string feeNQT = Intent.GetStringExtra("feeNQT") ?? "";

            FindViewById<TextView>(Resource.Id.txtTransaction).Text = Intent.GetStringExtra("transaction") ?? "";
            FindViewById<TextView>(Resource.Id.txtTransactionType).Text = Intent.GetStringExtra("transactionType") ?? "";
            FindViewById<TextView>(Resource.Id.txtSenderRS).Text = Intent.GetStringExtra("senderRS") ?? "";
            FindViewById<TextView>(Resource.Id.txtAssetName).Text = Intent.GetStringExtra("assetName") ?? "";
            // A missing amount extra stays an empty field instead of going to displayHelper.
            FindViewById<TextView>(Resource.Id.txtQuantity).Text = (quantityQNT == "") ? "" : displayHelper.qntToUnit(quantityQNT, decimals);
            FindViewById<TextView>(Resource.Id.txtPrice).Text = (priceNQT == "") ? "" : displayHelper.UnitToPrice(priceNQT, decimals);
            FindViewById<TextView>(Resource.Id.txtFee).Text = (feeNQT == "") ? "" : displayHelper.nqtToUnit(feeNQT);
            FindViewById<TextView>(Resource.Id.txtSenderPublicKey).Text = Intent.GetStringExtra("senderPublicKey") ?? "";
            // Timestamps are passed on even when the extra is missing, so
            // displayHelper.timestampToDate decides what a null shows.
            FindViewById<TextView>(Resource.Id.txtTimestamp).Text = displayHelper.timestampToDate(Intent.GetStringExtra("timestamp"));
            FindViewById<TextView>(Resource.Id.txtBlockTimestamp).Text = displayHelper.timestampToDate(Intent.GetStringExtra("blockTimestamp"));
        }
    }
}
