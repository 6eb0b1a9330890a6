/*
 * Extends the coin transfer screen with asset transfers. A spinner lists the sender's assets, and
 * the selected entry decides both the balance shown and which service call sends the funds.
 * setupView loads the asset map before the coin balance, and the spinner's selection handler
 * overwrites the balance box and the decimal count from that map. Submit checks, recipient lookup,
 * confirmation and PIN keypad follow AccountTransferFragment. After the PIN matches,
 * OnActivityResult sends coins through MakeTransfer when assets are disabled or the default
 * currency is selected; otherwise it looks up the asset id and calls MakeAssetTransfer.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using ZXing.Mobile;
using System.Collections.Generic;

namespace blockchain
{
    [Activity(Label = "@string/accountTransfer")]
    public class AssetTransferFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Request code for the PIN keypad; OnActivityResult acts on it only with an Ok result.
        /// </summary>
        private const int VALIDATE_PIN = 3;
        /// <summary>
        /// Request code whose Ok result copies the returned accountNo extra into the recipient box.
        /// </summary>
        private const int SCAN_ACCOUNT_NO = 4;

        Android.Widget.EditText txtFromAccountNo;
        Android.Widget.EditText txtToAccountNo;
        Android.Widget.EditText txtTransferAmount;
        Android.Widget.EditText txtBalanceNQT;
        Android.Widget.Spinner spinnerTransferType;

        /// <summary>
        /// Copied from the fragment arguments in OnCreateView. A missing pin, caller or
        /// secretPhrase becomes empty text, while a missing accountNo stays null.
        /// </summary>
        private string _ClearText_Pin = "";
        private string _ClearText_SecretPhrase = "";
        private string _ClearText_AcctNo = "";
        private string _Caller = "";
        /// <summary>
        /// Set during submit from IsValidAccount and read after the keypad returns, for both the
        /// coin and the asset paths.
        /// </summary>
        private string _RecipientPublicKey = "";
        /// <summary>
        /// Decimal places of the selected asset. The spinner handler resets it to the default on
        /// each change and then copies it from the matching AccountAsset; MakeAssetTransfer and the
        /// asset detail screen use it.
        /// </summary>
        private int _decimals = setting.default_decimal;
        /// <summary>
        /// Asset holdings from getAssetBalance. OnActivityResult indexes it by the selected spinner
        /// text, which is an assetName, so the keys must equal the asset names for that lookup to
        /// succeed.
        /// </summary>
        Dictionary<string, AccountAsset> _assetBalance = null;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This method inflates the layout defined in assettransfer.xml
            // The ScrollView is the root view of the layout
            RetainInstance = true;

            // Initialize the scanner first so it can track the current context
            MobileBarcodeScanner.Initialize(Activity.Application);
            // The arguments must be set by the creator of the fragment; only accountNo is copied
            // without a fallback.
            _ClearText_AcctNo = Arguments.GetString("accountNo");
            _ClearText_Pin = (Arguments.GetString("pin") == null) ? "" : Arguments.GetString("pin");
            _Caller = (Arguments.GetString("caller") == null) ? "" : Arguments.GetString("caller");
            _ClearText_SecretPhrase = (Arguments.GetString("secretPhrase") == null) ? "" : Arguments.GetString("secretPhrase");

            // The layout root must be a ScrollView for the JavaCast to succeed; the view is not
            // attached to the container here.
            ScrollView view = inflater.Inflate(Resource.Layout.assettransfer, container, false).JavaCast<ScrollView>();
            setupView(view);
            return view;


        }


        /// <summary>
        /// async void so it can await loading without blocking OnCreateView. The asset list is
        /// loaded before the coin balance fetch starts. Both calls write txtBalanceNQT, and so does
        /// the spinner handler whenever a selection is made.
        /// </summary>
        async void setupView(ScrollView v)
        {
            spinnerTransferType = v.FindViewById<Android.Widget.Spinner>(Resource.Id.assetSpinner);
            // The handler reads _assetBalance, which LoadAssetBalance fills before it assigns the
            // spinner adapter.
            spinnerTransferType.ItemSelected += spinnerTransferType_ItemSelected;
            txtFromAccountNo = v.FindViewById<Android.Widget.EditText>(Resource.Id.txtFromAccountNo);
            txtBalanceNQT = v.FindViewById<Android.Widget.EditText>(Resource.Id.txtBalanceNQT);
            txtToAccountNo = v.FindViewById<Android.Widget.EditText>(Resource.Id.txtToAccountNo);
            txtTransferAmount = v.FindViewById<Android.Widget.EditText>(Resource.Id.txtTransferAmount);
            txtFromAccountNo.Text = _ClearText_AcctNo;

            v.FindViewById<FloatingActionButton>(Resource.Id.btn_transfer).Click += btn_Submit_Click;
            v.FindViewById<Button>(Resource.Id.btnScanQr).Click += btn_ScanQR_Click;

            await LoadAssetBalance();
            await GetAccountBalance();

        }

        /// <summary>
        /// Resets the balance to 0 and the decimals to the default. It then scans the asset values
        /// for the first whose assetName equals the selected text, shows its quantityQNT converted
        /// by qntToUnit with that asset's decimals, and keeps those decimals. With no match, the
        /// balance stays 0.
        /// </summary>
        private void spinnerTransferType_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            Android.Widget.Spinner spinner = (Android.Widget.Spinner)sender;
            txtBalanceNQT.Text = "0";

            string select = spinner.GetItemAtPosition(e.Position).ToString();
            _decimals = setting.default_decimal;

            foreach (AccountAsset o in _assetBalance.Values)
            {
                if (o.assetName == select)
                {
                    txtBalanceNQT.Text = displayHelper.qntToUnit(o.quantityQNT, o.decimals);
                    _decimals = o.decimals;
                    break;
                }
            }


        }

        /// <summary>
        /// A thrown fetch becomes an empty map, and with no entries the spinner is given no
        /// adapter.
        /// </summary>
        private async Task LoadAssetBalance()
        {
            money oMoney = new money();

            try
            {
                _assetBalance = await oMoney.getAssetBalance(_ClearText_AcctNo);
            }
            catch (Exception)
            {
                _assetBalance = new Dictionary<string, AccountAsset>();
            }

            if (_assetBalance.Count > 0)
            {
                // Spinner labels are the asset names in the map's value order; the selection
                // handler and OnActivityResult map the chosen label back through _assetBalance.
                List<string> mylist = new List<string>();
                foreach (AccountAsset o in _assetBalance.Values)
                {
                    mylist.Add(o.assetName);
                }
                var adapter = new ArrayAdapter(Context, Resource.Layout.support_simple_spinner_dropdown_item, mylist);

                spinnerTransferType.Adapter = adapter;
            }


        }

        /// <summary>
        /// Called and awaited from setupView, so the catch block writes the views directly; the
        /// success path still posts its write through RunOnUiThread.
        /// </summary>
        private async Task GetAccountBalance()
        {
            try
            {
                money oMoney = new money();

                accountDTO obj = await oMoney.getBalance(_ClearText_AcctNo);
                // Shows the coin balance in display units, replacing whatever the spinner handler
                // last wrote.
                string balance = displayHelper.nqtToUnit(obj.balanceNQT);
                Activity.RunOnUiThread(() =>
                {
                    txtBalanceNQT.Text = balance;
                });
            }
            catch (Exception)
            {

                txtBalanceNQT.Text = "0";
                displayMsg(Resources.GetText(Resource.String.transferBalanceWarning));
            }
        }

        /// <summary>
        /// Unlike the coin fragment's version, this looks the recipient up with getAccount. It
        /// returns the public key, or the literal text False when the lookup throws or reports
        /// accountRS Error.
        /// </summary>
        private async Task<string> IsValidAccount(string accountNo)
        {
            accountDTO oAccountdto = new accountDTO();
            try
            {
                money oMoney = new money();
                oAccountdto = await oMoney.getAccount(accountNo);
                if (oAccountdto.accountRS == "Error")
                {
                    return "False";
                }
            }
            catch (Exception)
            {

                return "False";
            }


            return oAccountdto.publicKey;
        }
        private async void btn_ScanQR_Click(object sender, EventArgs e)
        {

            try
            {
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();

                // A null scan result leaves the recipient box unchanged; an exception shows the
                // scan error toast.
                var result = await scanner.Scan();

                if (result != null)
                    txtToAccountNo.Text = result.Text;
            }
            catch (Exception)
            {
                displayMsg(Resources.GetText(Resource.String.ViewError___Unable_to_scan_qrcode__le_));
            }
        }
        /// <summary>
        /// Same ordered checks as the coin screen, stopping at the first failure. The amount is
        /// compared with whatever the balance box shows at that moment, which is either the coin
        /// balance or the selected asset's converted quantity.
        /// </summary>
        private async void btn_Submit_Click(object sender, EventArgs e)
        {
            if (txtToAccountNo.Text.Trim() == "")
            {

                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.transferAcctXferAcctNoReq), ToastLength.Long);
                toast.SetGravity(Android.Views.GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            if (txtToAccountNo.Text.Trim() == txtFromAccountNo.Text.Trim())
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.transferXferAcctNoError), ToastLength.Long);
                toast.SetGravity(Android.Views.GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            if (txtTransferAmount.Text.Trim() == "")
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.transferAmountReq), ToastLength.Long);
                toast.SetGravity(Android.Views.GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            double dTryParse = 0.0;
            if (!Double.TryParse(txtTransferAmount.Text, out dTryParse))
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.transferInvalidAmount), ToastLength.Long);
                toast.SetGravity(Android.Views.GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }


            double balance = 0;
            // Unparseable balance text counts as 0. Example: shown asset balance 3 and amount 5
            // gives 5 > 3, so the toast appears and nothing is sent.
            double.TryParse(txtBalanceNQT.Text, out balance);
            if (dTryParse > balance)
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.transferInsufficientAmount), ToastLength.Long);
                toast.SetGravity(Android.Views.GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            // Uses the untrimmed recipient text for the lookup; the send later uses the trimmed
            // text.
            string sRes = await IsValidAccount(txtToAccountNo.Text);

            if (sRes == "False")
            {
                displayMsg(Resources.GetText(Resource.String.transferRecipientAcctNoVerifyError));
                return;
            }
            _RecipientPublicKey = sRes;

            // Nothing is sent here. Yes starts the keypad with VALIDATE_PIN, and No only closes
            // the dialog.
            Android.App.AlertDialog.Builder oDialog = new Android.App.AlertDialog.Builder(Context);
            oDialog.SetMessage(Resources.GetText(Resource.String.transferConfirmMsg));
            oDialog.SetPositiveButton(Resources.GetText(Resource.String.dialogYesButton), (c, ev) =>
            {
                Intent oIntent = new Intent(Context, typeof(KeypadActivity));
                oIntent.PutExtra("action", "validatepin");
                oIntent.PutExtra("caller", "AccountTransferFragment");
                StartActivityForResult(oIntent, VALIDATE_PIN);

            });

            oDialog.SetNegativeButton(Resources.GetText(Resource.String.dialogNoButton), (c, ev) => { });

            Dialog oDialog1 = oDialog.Create();
            oDialog1.Show();


        }

        /// <summary>
        /// Coin variant: the quantity is fixed at "0", and assetName and decimals come from the
        /// setting defaults. The transaction type text is built by GetTranType from the type and
        /// subtype numbers.
        /// </summary>
        void DisplayTransfer(sendMoneyDTO o)
        {

            displayMsg(base.Resources.GetText(Resource.String.transferCompleteMsg1) + " " + o.transactionJson?.recipientRS + " " + base.Resources.GetText(Resource.String.transferCompleteMsg2));
            txtToAccountNo.Text = "";
            txtTransferAmount.Text = "";
            if (o.transactionJson != null)
            {
                Intent intent = new Intent(Context, typeof(TransactionDetailActivity));
                intent.PutExtra("transaction", o.transactionJson.transaction);
                intent.PutExtra("transactionType", displayHelper.GetTranType(o.transactionJson.type.ToString(), o.transactionJson.subtype.ToString()));
                intent.PutExtra("assetName", setting.default_currency);
                intent.PutExtra("senderRS", o.transactionJson.senderRS);
                intent.PutExtra("recipientRS", o.transactionJson.recipientRS);
                intent.PutExtra("decimals", setting.default_decimal);
                intent.PutExtra("amountNQT", o.transactionJson.amountNQT);
                intent.PutExtra("quantity", "0");
                intent.PutExtra("feeNQT", o.transactionJson.feeNQT);
                intent.PutExtra("senderPublicKey", o.transactionJson.senderPublicKey);
                intent.PutExtra("timestamp", o.transactionJson.timestamp.ToString());
                intent.PutExtra("blockTimestamp", base.Resources.GetText(Resource.String.transferPendingUpdate));
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Asset variant: the quantity comes from the attachment's quantityQNT and the decimals
        /// from _decimals, so the detail screen uses the asset that was selected when the transfer
        /// was sent.
        /// </summary>
        void DisplayTransfer(TransferAssetResult o, string assetName)
        {

            displayMsg(base.Resources.GetText(Resource.String.transferCompleteMsg1) + " " + o.transactionJSON?.recipientRS + " " + base.Resources.GetText(Resource.String.transferCompleteMsg2));
            txtToAccountNo.Text = "";
            txtTransferAmount.Text = "";
            if (o.transactionJSON != null)
            {
                Intent intent = new Intent(Context, typeof(TransactionDetailActivity));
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
                intent.PutExtra("blockTimestamp", base.Resources.GetText(Resource.String.transferPendingUpdate));
                StartActivity(intent);
            }
        }

        /// <summary>
        /// getAccount only has to not throw, since its result is unused. If transfer then throws,
        /// the error text is set on the empty DTO created at the start.
        /// </summary>
        private async Task<sendMoneyDTO> MakeTransfer(string toPublicKey, string toAccountNo, string fee, string toAmount, string secretPhrase)
        {
            money oMoney = new money();
            accountDTO oAccountDTO = new accountDTO();

            sendMoneyDTO oResult = new sendMoneyDTO();
            try
            {

                oAccountDTO = await oMoney.getAccount(toAccountNo);
            }
            catch (Exception)
            {

                oResult.errorDescription = Resources.GetText(Resource.String.transferRecipientAcctNoVerifyError);
                return oResult;
            }



            try
            {
                oResult = await oMoney.transfer(toPublicKey, toAccountNo, fee, toAmount, secretPhrase);
            }
            catch (Exception)
            {
                oResult.errorDescription = Resources.GetText(Resource.String.transferInvalidAcctNo);

            }


            return oResult;
        }

        /// <summary>
        /// Follows the same two-step pattern as MakeTransfer, returning a TransferAssetResult.
        /// transferAsset also receives the sender's account number and _decimals alongside the
        /// quantity text and asset id.
        /// </summary>
        private async Task<TransferAssetResult> MakeAssetTransfer(string toPublicKey, string toAccountNo, string fee, string quantity, string secretPhrase, string asset, string assetName)
        {
            money oMoney = new money();
            accountDTO oAccountDTO = new accountDTO();

            TransferAssetResult oResult = new TransferAssetResult();
            try
            {

                oAccountDTO = await oMoney.getAccount(toAccountNo);
            }
            catch (Exception)
            {

                oResult.errorDescription = Resources.GetText(Resource.String.transferRecipientAcctNoVerifyError);
                return oResult;
            }



            try
            {
                oResult = await oMoney.transferAsset(_ClearText_AcctNo, secretPhrase, toAccountNo, toPublicKey, asset, assetName, quantity, _decimals);
            }
            catch (Exception)
            {
                oResult.errorDescription = Resources.GetText(Resource.String.transferInvalidAcctNo);

            }


            return oResult;
        }


        /// <summary>
        /// Once the returned PIN matches the argument PIN, the branch below picks coin or asset
        /// sending from the settings and the spinner. A mismatch returns silently.
        /// </summary>
        public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Check which request we're responding to
            if ((requestCode == VALIDATE_PIN) && (resultCode == (int)Result.Ok))
            {
                if ((data.GetStringExtra("pin") == _ClearText_Pin))
                {
                    // Coin path when assets are disabled or the default currency name is selected.
                    // The || short-circuits, so the spinner is not read when assets are disabled.
                    if (!setting.enable_asset || spinnerTransferType.SelectedItem.ToString() == setting.default_currency)
                    {
                        sendMoneyDTO oResult = await MakeTransfer(_RecipientPublicKey, txtToAccountNo.Text.Trim(), setting.transfer_fees, txtTransferAmount.Text.Trim(), _ClearText_SecretPhrase);

                        if (!String.IsNullOrEmpty(oResult.errorDescription))
                        {
                            displayMsg(oResult.errorDescription);
                            return;
                        }
                        DisplayTransfer(oResult);

                    }
                    else
                    {

                        // Looks up the asset id with the spinner text as the dictionary key. The
                        // amount text is passed untrimmed here, unlike the coin path.
                        string assetId = _assetBalance[spinnerTransferType.SelectedItem.ToString()].asset;
                        TransferAssetResult oResult = await MakeAssetTransfer(_RecipientPublicKey, txtToAccountNo.Text.Trim(), setting.transfer_fees, txtTransferAmount.Text, _ClearText_SecretPhrase, assetId, spinnerTransferType.SelectedItem.ToString());

                        // A non-empty errorDescription means failure and is shown as a toast;
                        // otherwise the asset result and the selected name go to the asset
                        // DisplayTransfer.
                        if (!String.IsNullOrEmpty(oResult.errorDescription))
                        {
                            displayMsg(oResult.errorDescription);
                            return;
                        }
                        DisplayTransfer(oResult, spinnerTransferType.SelectedItem.ToString());

                    }


                }
                else
                {
                    return;
                }

            }

            // Copies the returned account number into the recipient box without validating it; the
            // checks run on the next submit.
            if ((requestCode == SCAN_ACCOUNT_NO) && (resultCode == (int)Result.Ok))
            {
                string accountNo = data.GetStringExtra("accountNo");

                txtToAccountNo.Text = accountNo;

            }
        }

        /// <summary>
        /// Shared toast helper, shown long at the top of the screen like the inline submit-check
        /// toasts.
        /// </summary>
        private void displayMsg(string message)
        {
            Toast toast = Toast.MakeText(Context, message, ToastLength.Long);
            toast.SetGravity(Android.Views.GravityFlags.Top, 0, 0);
            toast.Show();
        }

    }
}
