/*
 * Lets the user send the configured default asset from the signed-in account to a recipient, who
 * is either typed in or scanned from a QR code. Creating the view reads the account number, PIN,
 * secret phrase and default asset name from the fragment arguments. It then wires the two buttons
 * and loads the account's asset balances, which are later looked up by the default asset name.
 * Submitting checks the form locally, fetches the recipient's public key, asks for confirmation
 * and starts a keypad activity for the PIN. The transfer runs only in the activity result
 * callback, after the returned PIN matches the stored one, and on success it opens a transaction
 * detail screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using blockchain;

namespace blockchain
{
    [Activity(Label = "@string/accountTransfer")]
    public class SingleAssetTransferFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Request code passed to the PIN keypad activity; OnActivityResult matches on it to know
        /// that the result should trigger the asset transfer.
        /// </summary>
        const int VALIDATE_PIN = 3;
        /// <summary>
        /// Request code for an activity that returns an account number in the "accountNo" extra;
        /// OnActivityResult copies that value into the recipient field.
        /// </summary>
        const int SCAN_ACCOUNT_NO = 4;
        /// <summary>
        /// Values taken from the fragment arguments: the PIN is compared with the one the keypad
        /// returns, and the secret phrase is handed to the transfer call.
        /// </summary>
        string _ClearText_Pin = "";
        string _ClearText_SecretPhrase = "";
        string _ClearText_AcctNo = "";
        string _Caller = "";
        /// <summary>
        /// Public key that IsValidAccount finds for the recipient, held between the submit click
        /// and the PIN result that sends the transfer.
        /// </summary>
        string _RecipientPublicKey = "";
        string _defaultAsset = "";
        string _type = "MAIN";
        /// <summary>
        /// Decimal count sent with the quantity to the asset transfer call and passed on to the
        /// detail screen.
        /// </summary>
        int _decimals = setting.default_asset_decimal;

        private EditText txtFromAccountNo;
        private EditText txtToAccountNo;
        private EditText txtTransferAmount;
        private EditText txtBalanceNQT;
        Spinner spinnerTransferType;

        /// <summary>
        /// Balances filled by LoadAssetBalance; OnActivityResult reads the entry stored under the
        /// default asset name to get the asset id, so the transfer needs that entry.
        /// </summary>
        Dictionary<string, AccountAsset> _assetBalance;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Keeps this fragment instance, and with it the fields above, across configuration
            // changes such as rotation.
            base.RetainInstance = true;
            // Initialize the scanning library
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Activity.Application);

            // accountNo has no fallback, so it is null if the argument is absent; every other
            // argument falls back to an empty string.
            _ClearText_AcctNo = Arguments.GetString("accountNo");
            _ClearText_Pin = Arguments.GetString("pin") ?? "";
            _Caller = Arguments.GetString("caller") ?? "";
            _ClearText_SecretPhrase = Arguments.GetString("secretPhrase") ?? "";
            _defaultAsset = Arguments.GetString("defaultAsset") ?? "";

            // The layout's root is cast to a ScrollView because setupView takes one.
            var view = inflater.Inflate(Resource.Layout.account_transfer2, container, false).JavaCast<ScrollView>();
            setupView(view);
            return view;

        }

        /// <summary>
        /// async void so OnCreateView can start it without waiting; the view is returned before the
        /// balance has loaded.
        /// </summary>
        private async void setupView(ScrollView v)
        {
            txtFromAccountNo = v.FindViewById<EditText>(Resource.Id.AcctNo);
            txtToAccountNo = v.FindViewById<EditText>(Resource.Id.RecipientNo);
            txtTransferAmount = v.FindViewById<EditText>(Resource.Id.TransferAmount);
            txtBalanceNQT = v.FindViewById<EditText>(Resource.Id.BalanceNQT);

            txtFromAccountNo.Text = _ClearText_AcctNo;
            v.FindViewById(Resource.Id.btn_Submit).Click += btn_Submit_Click;
            v.FindViewById(Resource.Id.btn_ScanQR).Click += btn_ScanQR_Click;

            // Until this finishes the balance field is empty, and the submit check then parses the
            // balance as zero.
            await LoadAssetBalance();
        }

        /// <summary>
        /// Fetches every asset balance of the sender and shows the default asset's quantity
        /// converted to units with the default decimal count.
        /// </summary>
        async System.Threading.Tasks.Task LoadAssetBalance()
        {
            var oMoney = new money();
            try
            {
                _assetBalance = await oMoney.getAssetBalance(_ClearText_AcctNo);
            }
            catch (Exception)
            {
                // After a failed request an empty dictionary stands in, so the Count check below
                // still works and the user sees a connection message.
                _assetBalance = new Dictionary<string, AccountAsset>();
                displayMsg(Resources.GetText(Resource.String.BadConnection));
            }
            // Only the entry whose name equals the default asset writes the balance field; if no
            // entry matches, the field keeps its previous text.
            if (_assetBalance.Count > 0)
            {
                List<string> assets = new List<string>();
                foreach (var item in _assetBalance.Values)
                {
                    if (item.assetName == setting.default_asset)
                    {
                        assets.Add(item.assetName);
                        txtBalanceNQT.Text = displayHelper.qntToUnit(item.quantityQNT, setting.default_asset_decimal);
                    }
                }
            }

        }

        /// <summary>
        /// Returns the account's public key, or the literal string "False" when the lookup throws
        /// or reports "Error" as the account RS; btn_Submit_Click compares against that string.
        /// </summary>
        async System.Threading.Tasks.Task<string> IsValidAccount(String accountNo)
        {
            accountDTO accountdto = new accountDTO();
            try
            {
                var oMoney = new money();
                accountdto = await oMoney.getAccount(accountNo);
                if (accountdto.accountRS == "Error")
                {
                    return "False";
                }
            }
            catch (Exception ex)
            {
                return "False";
            }

            return accountdto.publicKey;
        }
        /// <summary>
        /// Opens the camera scanner and puts the decoded text into the recipient field; a null
        /// result leaves the field as it was.
        /// </summary>
        private async void btn_ScanQR_Click(object sender, EventArgs e)
        {
            try
            {
                ZXing.Mobile.MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                if (result != null)
                {
                    txtToAccountNo.Text = result.Text;
                }
            }
            catch (Exception ex)
            {
                displayMsg(Resources.GetText(Resource.String.fields_required));
            }
        }
        /// <summary>
        /// Validates in this order: recipient present, recipient different from the sender, amount
        /// present and numeric, amount not above the shown balance. The first failure shows a toast
        /// and returns. Example: with 12.5 shown as the balance, an amount of 20 is rejected while
        /// 12.5 passes.
        /// </summary>
        private async void btn_Submit_Click(object sender, EventArgs e)
        {
            if (txtToAccountNo.Text.Trim() == "")
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.missing_recipient), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }
            if (txtToAccountNo.Text.Trim() == txtFromAccountNo.Text.Trim())
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.invalid_recipient), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }
            if (txtTransferAmount.Text.Trim() == "")
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.missing_amount), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            double amount = 0;
            // double.TryParse uses the current culture, so which decimal separator is accepted
            // depends on the device locale.
            if (!double.TryParse(txtTransferAmount.Text, out amount))
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.invalid_amount), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }
            double balance = 0;
            // A failed parse leaves balance at 0, so any positive amount is then rejected.
            double.TryParse(txtBalanceNQT.Text, out balance);
            if (amount > balance)
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.balance_not_enough), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }


            // Network lookup of the recipient; the key it returns is stored for the transfer that
            // follows PIN validation.
            String clearPublicKey = await IsValidAccount(txtToAccountNo.Text);
            if (clearPublicKey == "False")
            {
                displayMsg(Resources.GetText(Resource.String.recipt_not_exit));
                return;
            }

            _RecipientPublicKey = clearPublicKey;
            // Ask to confirm transaction
            var builder = new AlertDialog.Builder(Context);
            builder.SetMessage(Resources.GetString(Resource.String.confirm_send_asset));
            // Nothing is sent from this handler; the keypad result comes back to OnActivityResult
            // with VALIDATE_PIN, and the transfer is made there.
            builder.SetPositiveButton(Resources.GetText(Resource.String.yes), (ss, ee) =>
            {
                // Validate the Entered Pin
                var intent = new Intent(Context, typeof(KeypadActivity));
                intent.PutExtra("action", "validatepin");
                intent.PutExtra("caller", "AccountTransferFragment");
                StartActivityForResult(intent, VALIDATE_PIN);

            });
            builder.SetNegativeButton(Resources.GetText(Resource.String.no), (ss, ee) =>
            {
                return;
            });

            var dialog = builder.Create();
            dialog.Show();

        }
        /// <summary>
        /// Shows a success toast naming the recipient and clears the recipient and amount fields.
        /// When the response carries transaction data, it opens the detail screen with the amount,
        /// the default currency name and decimals, and a zero quantity.
        /// </summary>
        private void DisplayTransfer(sendMoneyDTO o)
        {
            displayMsg(Resources.GetString(Resource.String.ar_label_txt_success) + " " + o.transactionJson?.recipientRS + " " + Resources.GetString(Resource.String.ar_label_txt_success1));
            txtToAccountNo.Text = "";
            txtTransferAmount.Text = "";

            if (o.transactionJson != null)
            {
                var intent = new Intent(Context, typeof(TransactionDetailActivity));
                intent.PutExtra("transaction", o.transactionJson.transaction);
                intent.PutExtra("transactionType", displayHelper.GetTranType((o.transactionJson.type).ToString(), (o.transactionJson.subtype).ToString()));
                intent.PutExtra("assetName", setting.default_currency);
                intent.PutExtra("senderRS", o.transactionJson.senderRS);
                intent.PutExtra("recipientRS", o.transactionJson.recipientRS);
                intent.PutExtra("decimals", setting.default_decimal);
                intent.PutExtra("amountNQT", o.transactionJson.amountNQT);
                intent.PutExtra("quantity", "0");
                intent.PutExtra("feeNQT", o.transactionJson.feeNQT);
                intent.PutExtra("senderPublicKey", o.transactionJson.senderPublicKey);
                intent.PutExtra("timestamp", (o.transactionJson.timestamp).ToString());
                intent.PutExtra("blockTimestamp", Resources.GetString(Resource.String.pending));

                StartActivity(intent);
            }
        }

        /// <summary>
        /// Asset variant of the same flow: passes the asset name, the attachment's quantity and
        /// _decimals so the detail screen can show the quantity moved; the block timestamp extra
        /// holds the pending label.
        /// </summary>
        private void DisplayTransfer(TransferAssetResult o, string assetName)
        {
            displayMsg(Resources.GetString(Resource.String.ar_label_txt_success) + " " + o.transactionJSON?.recipientRS + " " + Resources.GetString(Resource.String.ar_label_txt_success1));
            txtToAccountNo.Text = "";
            txtTransferAmount.Text = "";

            if (o.transactionJSON != null)
            {
                var intent = new Intent(Context, typeof(TransactionDetailActivity));
                intent.PutExtra("transaction", o.transactionJSON.transaction);
                intent.PutExtra("transactionType", displayHelper.GetTranType(o.transactionJSON.type.ToString(), o.transactionJSON.subtype.ToString()));
                intent.PutExtra("assetName", assetName);
                intent.PutExtra("senderRS", o.transactionJSON.senderRS);
                intent.PutExtra("recipientRS", o.transactionJSON.recipientRS);
                intent.PutExtra("amountNQT", o.transactionJSON.amountNQT);
                intent.PutExtra("quantity", o.transactionJSON.attachment.quantityQNT);
                intent.PutExtra("decimals", _decimals);
                intent.PutExtra("feeNQT", o.transactionJSON.feeNQT);
                intent.PutExtra("senderPublicKey", o.transactionJSON.senderPublicKey);
                intent.PutExtra("timestamp", o.transactionJSON.timestamp.ToString());
                intent.PutExtra("blockTimestamp", Resources.GetString(Resource.String.pending));

                StartActivity(intent);
            }
        }
        /// <summary>
        /// Looks up the recipient first: if that throws, it returns an empty result carrying the
        /// recipient-not-found message. If the transfer throws, the empty result carries the
        /// failure message instead. Callers detect failure through errorDescription alone.
        /// </summary>
        async System.Threading.Tasks.Task<sendMoneyDTO> MakeTransfer(String toPublicKey, String toAccountNo, String fee, String toAmount, string secretPhrase)
        {
            var oMoney = new money();
            accountDTO accountDTO = new accountDTO();
            sendMoneyDTO sendMoney = new sendMoneyDTO();

            try
            {
                accountDTO = await oMoney.getAccount(toAccountNo);
            }
            catch (Exception ex)
            {
                sendMoney.errorDescription = Resources.GetText(Resource.String.recipt_not_exit);
                return sendMoney;
            }

            try
            {
                sendMoney = await oMoney.transfer(toPublicKey, toAccountNo, fee, toAmount, secretPhrase);

            }
            catch (Exception ex)
            {
                sendMoney.errorDescription = Resources.GetText(Resource.String.transaction_fail);
            }
            return sendMoney;

        }
        /// <summary>
        /// Same two-stage pattern for an asset: only a throw from the recipient lookup changes the
        /// outcome. The transfer is sent from the stored account with the quantity string and
        /// _decimals.
        /// </summary>
        async System.Threading.Tasks.Task<TransferAssetResult> MakeAssetTransfer(String toPublicKey, String toAccountNo, String fee, string quantity, string secretPhrase, string asset, string assetName)
        {
            var oMoney = new money();
            accountDTO accountDTO = new accountDTO();
            TransferAssetResult sendAsset = new TransferAssetResult();

            try
            {
                accountDTO = await oMoney.getAccount(toAccountNo);
            }
            catch (Exception ex)
            {
                sendAsset.errorDescription = Resources.GetText(Resource.String.recipt_not_exit);
                return sendAsset;
            }

            try
            {
                sendAsset = await oMoney.transferAsset(_ClearText_AcctNo, secretPhrase, toAccountNo, toPublicKey, asset, assetName, quantity, _decimals);
            }
            catch (Exception ex)
            {
                sendAsset.errorDescription = Resources.GetText(Resource.String.transaction_fail);
            }

            return sendAsset;
        }
        /// <summary>
        /// Handles the keypad result and the account-number result in two independent checks; a
        /// request code matching neither does nothing.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The transfer runs only when the keypad returned OK and its PIN equals the stored
            // PIN; otherwise nothing happens and no message is shown.
            if ((requestCode == VALIDATE_PIN) && resultCode == (int)Result.Ok && (data.GetStringExtra("pin") == _ClearText_Pin))
            {
                // The asset id comes from the loaded balances, so this relies on the default
                // asset's entry having been loaded.
                string assetId = _assetBalance[setting.default_asset].asset;
                // The amount text is passed untrimmed as the quantity, together with the
                // configured transfer fee.
                TransferAssetResult sendAsset = await MakeAssetTransfer(_RecipientPublicKey, txtToAccountNo.Text.Trim(), setting.transfer_fees, txtTransferAmount.Text, _ClearText_SecretPhrase, assetId, setting.default_asset);

                // A non-empty errorDescription marks a failure from either stage of
                // MakeAssetTransfer.
                if (!string.IsNullOrEmpty(sendAsset.errorDescription))
                {
                    displayMsg(sendAsset.errorDescription);
                    return;
                }
                DisplayTransfer(sendAsset, setting.default_asset);

            }

            if (requestCode == SCAN_ACCOUNT_NO && resultCode == (int)Result.Ok)
            {
                var accountNo = data.GetStringExtra("accountNo");
                txtToAccountNo.Text = accountNo;
            }
        }



        /// <summary>
        /// Shared toast helper: long duration and pinned to the top of the screen, like the inline
        /// validation toasts.
        /// </summary>
        private void displayMsg(string message)
        {
            Toast toast = Toast.MakeText(Context, message, ToastLength.Long);
            toast.SetGravity(GravityFlags.Top, 0, 0);
            toast.Show();
        }
    }
}
