/*
 * Shows one transaction's fields, read from the starting intent's extras. Amount and fee are
 * converted from NQT, the asset quantity by the given decimals, and both timestamps are formatted
 * as dates.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace blockchain
{
    [Activity(Label = "@string/transactionDetail")]
    public class TransactionDetailActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TransactionDetail);

            // Decimal places for the asset quantity only; amount and fee always use the native
            // currency's conversion.
            int decimals = Intent.GetIntExtra("decimals", setting.default_decimal);
            string quantity = Intent.GetStringExtra("quantity") ?? "";

            FindViewById<TextView>(Resource.Id.txtTransaction).Text = Intent.GetStringExtra("transaction") ?? "";
            FindViewById<TextView>(Resource.Id.txtTransactionType).Text = Intent.GetStringExtra("transactionType") ?? "";
            FindViewById<TextView>(Resource.Id.txtSenderRS).Text = Intent.GetStringExtra("senderRS") ?? "";
            FindViewById<TextView>(Resource.Id.txtRecipientRS).Text = Intent.GetStringExtra("recipientRS") ?? "";
            // Goes through the local nqtToUnit, so a missing amount shows as empty.
            FindViewById<TextView>(Resource.Id.txtAmount).Text = nqtToUnit(Intent.GetStringExtra("amountNQT"));
            FindViewById<TextView>(Resource.Id.txtAssetName).Text = Intent.GetStringExtra("assetName") ?? "";
            FindViewById<TextView>(Resource.Id.txtQuantity).Text = (quantity == "") ? "" : displayHelper.qntToUnit(quantity, decimals);
            FindViewById<TextView>(Resource.Id.txtFee).Text = nqtToUnit(Intent.GetStringExtra("feeNQT"));
            FindViewById<TextView>(Resource.Id.txtSenderPublicKey).Text = Intent.GetStringExtra("senderPublicKey") ?? "";
            // Timestamps go to displayHelper even when missing, which then decides what a null
            // shows.
            FindViewById<TextView>(Resource.Id.txtTimestamp).Text = displayHelper.timestampToDate(Intent.GetStringExtra("timestamp"));
            FindViewById<TextView>(Resource.Id.txtBlockTimestamp).Text = displayHelper.timestampToDate(Intent.GetStringExtra("blockTimestamp"));
        }

        /// <summary>
        /// Guards against both null and empty, since amountNQT and feeNQT are read without a ??
        /// default.
        /// </summary>
        private static string nqtToUnit(string nqt)
        {
            return string.IsNullOrEmpty(nqt) ? "" : displayHelper.nqtToUnit(nqt);
        }
    }
}
