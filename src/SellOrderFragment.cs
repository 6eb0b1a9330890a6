/*
 * Runs a sell-order screen for exchange assets. It loads the account's asset holdings, currency
 * balance and the best bid price, and keeps the total field equal to price times quantity.
 * setupView runs LoadAssetBalance, GetAccountBalance and GetBestPrice in that order; GetBestPrice
 * reads _assetNumber and _decimals, which the spinner's selection handler sets. Submitting checks
 * the inputs, asks for confirmation and starts KeypadActivity. OnActivityResult compares the
 * returned pin with the one from the arguments, then places the ask order and opens a detail
 * screen. A buy order chosen in PickOrderActivity has its price copied into the price field.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Newtonsoft.Json;
using Android.OS;
using Android.Content;
using Android.Support.V4.App;
using Android.App;
using System.Threading.Tasks;

namespace blockchain
{
    [Activity(Label = "@string/sell")]
    public class SellOrderFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Reads the caller's arguments and builds the view. Pin, caller and secret phrase fall
        /// back to empty strings when absent, but accountNo can stay null. RetainInstance keeps
        /// this fragment instance across configuration changes.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            RetainInstance = true;
            _ClearText_AcctNo = Arguments.GetString("accountNo");
            _ClearText_Pin = Arguments.GetString("pin") ?? "";
            _Caller = Arguments.GetString("caller") ?? "";
            _ClearText_SecretPhrase = Arguments.GetString("secretPhrase") ?? "";
            // The layout root is cast with as, so a root that is not a ScrollView yields null and
            // setupView would then fail on its first lookup.
            ScrollView view = inflater.Inflate(Resource.Layout.sell, container, false) as ScrollView;
            setupView(view);
            return view;
        }

        /// <summary>
        /// Request codes that OnActivityResult uses to tell the keypad result apart from the
        /// order-picker result.
        /// </summary>
        private const int VALIDATE_PIN = 3;
        private const int PICK_ORDER = 4;

        private string _ClearText_Pin = "";
        private string _ClearText_SecretPhrase = "";
        private string _ClearText_AcctNo = "";
        private string _Caller = "";
        private string _RecipientPublicKey="";

        private EditText txtFromAccountNo;
        private EditText txtQuantity;
        private EditText txtPrice;
        private EditText txtBalanceNQT;
        private Spinner spinnerAssetType;
        private TextView textPrice;
        private string offerPrice;
        private string balanceText;
        private string defaultCurrency;
        private string _assetNumber;
        private TextView textAssetBalance;
        private TextView textBalanceNQT;
        private TextView textTotalAmount;
        private EditText txtTotalAmount;
        /// <summary>
        /// Starts from the configured default and is replaced by the selected asset's decimals. It
        /// is used for bid price conversion and is passed to the order picker and the detail
        /// screen.
        /// </summary>
        private int _decimals = setting.default_decimal;

        /// <summary>
        /// Declared async void, so the awaits below run one after another without blocking the
        /// caller, and exceptions that escape them are not returned to OnCreateView.
        /// </summary>
        private async void setupView(ScrollView v)
        {
            spinnerAssetType = v.FindViewById<Spinner>(Resource.Id.spinnerAssetType);
            spinnerAssetType.ItemSelected += spinnerAssetType_ItemSelected;

            txtFromAccountNo = v.FindViewById<EditText>(Resource.Id.editTextFromAccountNo);
            txtBalanceNQT = v.FindViewById<EditText>(Resource.Id.editTextBalanceNQT);

            txtQuantity = v.FindViewById<EditText>(Resource.Id.editTextQuantity);
            txtQuantity.Text = "1";
            txtPrice = v.FindViewById<EditText>(Resource.Id.editPrice);
            textBalanceNQT = v.FindViewById<TextView>(Resource.Id.textBalanceNQT);
            textBalanceNQT.Text = Resources.GetText(Resource.String.balance) + "(" + setting.default_currency + ")";
            textPrice = v.FindViewById<TextView>(Resource.Id.textPrice);
            offerPrice = Resources.GetText(Resource.String.offerPrice);
            balanceText = Resources.GetText(Resource.String.balance);
            textAssetBalance = v.FindViewById<TextView>(Resource.Id.textAssetBalance);
            textTotalAmount = v.FindViewById<TextView>(Resource.Id.TextTotalAmount);
            txtTotalAmount = v.FindViewById<EditText>(Resource.Id.editTotalAmount);

            defaultCurrency = setting.default_currency;
            txtFromAccountNo.Text = _ClearText_AcctNo;

            v.FindViewById<global::Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.btn_Submit).Click += btn_Submit_Click;

            // Fires on both gaining and losing focus, so the total is refreshed whenever the user
            // moves between the quantity and price fields.
            txtQuantity.FocusChange += (sender, e) =>
            {
                CalculateTotal();
            };

            txtPrice.FocusChange += (sender, e) =>
            {
                CalculateTotal();
            };

           v.FindViewById<Button>(Resource.Id.btn_ViewBuyOrder).Click += btn_ViewBuyOrder_Click;

            // The asset list must load first so the spinner has a selection, and with it an asset
            // number, before the best bid price is requested.
            await LoadAssetBalance();
            await GetAccountBalance();
            await GetBestPrice();
            CalculateTotal();
        }

        /// <summary>
        /// Multiplies the parsed price by the parsed quantity; for example, price 2.5 and quantity
        /// 4 writes "10". If either field fails to parse, the total field keeps its previous text.
        /// </summary>
        private void CalculateTotal()
        {
            double price, quantity;
            if (double.TryParse(txtPrice.Text, out price) && double.TryParse(txtQuantity.Text, out quantity))
            {
                double result = price
                                  *
                                  quantity;
                txtTotalAmount.Text = result.ToString();
            }
        }

        /// <summary>
        /// Sets the price label to the offer text followed by the asset and currency in
        /// parentheses. It then scans _assetBalance for the first entry whose name matches the
        /// selection. If none matches, the balance, decimals and asset number keep their earlier
        /// values.
        /// </summary>
        private void spinnerAssetType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

            string assetType = ((Spinner)sender).GetItemAtPosition(e.Position).ToString();
            textPrice.Text =
                offerPrice + "(" + assetType + "->" + defaultCurrency + ")";
            foreach (AccountAsset asset in _assetBalance.Values)
            {
                if (asset.assetName == assetType)
                {
                    textAssetBalance.Text = " (" + balanceText + " : " + displayHelper.qntToUnit(asset.quantityQNT, asset.decimals) + ")";
                    // GetAccountBalance writes the currency balance into this same field, so
                    // whichever of the two runs last decides what it shows.
                    txtBalanceNQT.Text = displayHelper.qntToUnit(asset.quantityQNT,asset.decimals);
                    _decimals = asset.decimals;
                    _assetNumber = asset.asset;
                    return;
                }
            }
        }
        private Dictionary<string, AccountAsset> _assetBalance;

        /// <summary>
        /// On any exception the holdings become an empty dictionary, which leaves the spinner
        /// without an adapter, so SelectedItem stays null, as OnActivityResult checks.
        /// </summary>
        private async Task LoadAssetBalance()
        {
            var ep = new money();
            try
            {
                _assetBalance = await ep.getAssetBalance(_ClearText_AcctNo);
            }
            catch (Exception)
            {
                _assetBalance = new Dictionary<string, AccountAsset>();
            }
            if (_assetBalance.Count > 0)
            {
                List<string> assetList = new List<string>();
                foreach (var asset in _assetBalance.Values)
                {
                    // The default currency is left out of the list so that only tradable assets
                    // can be chosen.
                    if(asset.assetName!=setting.default_currency)
                    {
                        assetList.Add(asset.assetName);
                    }
                }
                var  assetAdapter = new ArrayAdapter(this.Context, Resource.Layout.my_spinner_textview, assetList);
                spinnerAssetType.Adapter = assetAdapter;
                // Preselects the configured default asset by its display name.
                int pos = assetAdapter.GetPosition(setting.default_asset);
                spinnerAssetType.SetSelection(pos);
            }
        }
        /// <summary>
        /// Fetches the account and converts balanceNQT for display. On failure it shows "0" and a
        /// connection-error toast.
        /// </summary>
        private async Task GetAccountBalance()
        {
            try
            {
                var ep = new money();
                accountDTO m = await ep.getBalance(_ClearText_AcctNo);
                string balance = displayHelper.nqtToUnit(m.balanceNQT);
                Activity.RunOnUiThread(() =>
                {
                    txtBalanceNQT.Text = balance;
                });
            }
            catch (Exception ex)
            {
                txtBalanceNQT.Text = "0";
                displayMsg(Resources.GetText(Resource.String.BadConnection));
            }
        }

        /// <summary>
        /// Treats the first entry of bidOrders as the best bid and converts it with the current
        /// decimals. With no bids the price stays "0", and on failure it is set to "0" with a
        /// connection-error toast.
        /// </summary>
        private async Task GetBestPrice()
        {
            try
            {
                var ep = new money();
                string bestPrice = "0";
                Bidorder bidOrderdto = await ep.getBidOrder(_assetNumber);
                if (bidOrderdto.bidOrders.Length > 0)
                    bestPrice = displayHelper.UnitToPrice(bidOrderdto.bidOrders[0].priceNQT, _decimals);
                Activity.RunOnUiThread(() =>
                {
                    txtPrice.Text = bestPrice;
                });
            }
            catch (Exception ex)
            {
                txtPrice.Text = "0";
                displayMsg(Resources.GetText(Resource.String.BadConnection));
            }
        }
        /// <summary>
        /// Returns the string "False" when the service reports "Error" as accountRS or the call
        /// throws; otherwise it returns the account's public key.
        /// </summary>
        private async Task<string> IsValidAccount(string accountNo)
        {
            accountDTO accountdto = new accountDTO();
            try
            {
                var ep = new money();
                accountdto = await ep.getAccount(accountNo);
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
        /// Opens the order picker for buy orders on the current asset and passes the decimals as a
        /// string. The chosen price comes back through OnActivityResult under PICK_ORDER.
        /// </summary>
        private void btn_ViewBuyOrder_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this.Context, typeof(PickOrderActivity));
            intent.PutExtra("orderType", "buy");
            intent.PutExtra("decimals", _decimals.ToString());
            intent.PutExtra("caller", "BuyOrderFragment");
            intent.PutExtra("assetNumber", _assetNumber);
            StartActivityForResult(intent, PICK_ORDER);
            return;
        }
        /// <summary>
        /// Refreshes the total and then validates input. Quantity and price must each be non-blank
        /// and parse as a double, and each failure shows a top toast and stops. Only parsing is
        /// checked here.
        /// </summary>
        private void btn_Submit_Click(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                CalculateTotal();
            });

            
            if (txtQuantity.Text.Trim() == "")
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.errInvalidQuantity), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }
            double quantity = 0;
            if ( !double.TryParse(txtQuantity.Text,out quantity))
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.errInvalidQuantity), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            if (txtPrice.Text.Trim() == "")
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.errInvalidPrice), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            double price = 0;
            if (!double.TryParse(txtPrice.Text, out price))
            {
                Toast toast = Toast.MakeText(Context, Resources.GetText(Resource.String.errInvalidPrice), ToastLength.Long);
                toast.SetGravity(GravityFlags.Top, 0, 0);
                toast.Show();
                return;
            }

            // After the user confirms, pin entry is delegated to KeypadActivity; cancelling closes
            // the dialog without any further action.
            AlertDialog.Builder alert = new AlertDialog.Builder(Context);
            alert.SetMessage(Resources.GetText(Resource.String.confirmPlaceorder));
            alert.SetPositiveButton(Resources.GetText(Resource.String.yes), (senderAlert, args) =>
            {
                // verify pin
                Intent intent = new Intent(Context, typeof(KeypadActivity));
                intent.PutExtra("action", "validatepin");
                intent.PutExtra("caller", "SellOrderFragment");
                StartActivityForResult(intent, VALIDATE_PIN);
            });
            alert.SetNegativeButton(Resources.GetText(Resource.String.cancel), (senderAlert, args) =>
            {
            });
            Dialog dialog = alert.Create();
            dialog.Show();
        }


        /// <summary>
        /// Opens the order detail screen only when the response carries transactionJSON. Because
        /// the order has just been submitted, the block timestamp slot carries the
        /// unconfirmed-transaction message instead of a time.
        /// </summary>
        private void DisplayTransfer(AskOrderTransactionDTO o,string assetName)
        {
            if (o.transactionJSON != null)
            {
                Intent intent = new Intent(Context, typeof(ExgOrderDetailActivity));
                intent.PutExtra("transaction", assetName);
                intent.PutExtra("transactionType", "Ask Order");
                intent.PutExtra("senderRS", o.transactionJSON.senderRS);
                intent.PutExtra("assetName", assetName);
                intent.PutExtra("quantityQNT", o.transactionJSON.attachment.quantityQNT);
                intent.PutExtra("priceNQT", o.transactionJSON.attachment.priceNQT);
                intent.PutExtra("feeNQT", o.transactionJSON.feeNQT);
                intent.PutExtra("decimals", _decimals);
                intent.PutExtra("senderPublicKey", o.transactionJSON.senderPublicKey);
                intent.PutExtra("timestamp", o.transactionJSON.timestamp.ToString());
                intent.PutExtra("blockTimestamp", Resources.GetText(Resource.String.unconfirmTransactionMsg));
                this.StartActivity(intent);
            }

        }

        /// <summary>
        /// Any exception becomes errorDescription on a fresh DTO, so callers check that field
        /// instead of catching.
        /// </summary>
        private async Task<AskOrderTransactionDTO> PlaceAskOrder(string assetNumber, string quantityQNT,string priceNQT,string decimals, string secretPhrase)
        {
            var money = new money();
            AskOrderTransactionDTO askOrderdto = new AskOrderTransactionDTO();
            try
            {
                askOrderdto = await money.placeAskOrder(assetNumber, quantityQNT, priceNQT,decimals,secretPhrase);
            }
            catch (Exception ex)
            {
                askOrderdto.errorDescription = Resources.GetText(Resource.String.errProcessing);
            }
            return askOrderdto;
        }

        /// <summary>
        /// Handles both the pin check and the order-picker result; a result that is not Ok is
        /// ignored for either request.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == VALIDATE_PIN && resultCode == (int)Result.Ok)
            {
                // A pin that does not match the one from the fragment's arguments ends the flow
                // with no message.
                if (data.GetStringExtra("pin") == _ClearText_Pin)
                {
                    if (spinnerAssetType.SelectedItem == null) //no asset to trade
                    {
                        displayMsg(Resources.GetText(Resource.String.errProcessing));
                        return;
                    }
                    // Uses the spinner's displayed name as the dictionary key to get the asset
                    // number and decimals. Quantity and price are passed as the raw field text.
                    string assetNumber = _assetBalance[spinnerAssetType.SelectedItem.ToString()].asset;
                    string decimals = _assetBalance[spinnerAssetType.SelectedItem.ToString()].decimals.ToString();
                    AskOrderTransactionDTO transferDTO = await PlaceAskOrder(assetNumber, txtQuantity.Text, txtPrice.Text,decimals, _ClearText_SecretPhrase);
                    if (!string.IsNullOrEmpty(transferDTO.errorDescription))
                    {
                        displayMsg(transferDTO.errorDescription);
                    }
                    else
                    {
                        // After a successful order the quantity is reset to "0", and the
                        // recalculated total becomes "0".
                        Activity.RunOnUiThread(() =>
                        {
                            txtQuantity.Text = "0";
                            CalculateTotal();
                        });
                        DisplayTransfer(transferDTO, spinnerAssetType.SelectedItem.ToString());
                    }
                }
            }


            // Copies the picked order's price string into the price field and recomputes the total
            // from it.
            if (requestCode == PICK_ORDER && resultCode == (int)Result.Ok)
            {
                string price = data.GetStringExtra("price");
                txtPrice.Text = price;
                this.CalculateTotal();
            }
        }

        /// <summary>
        /// Shows a long toast anchored at the top of the screen, in the same way the validation
        /// messages are shown.
        /// </summary>
        private void displayMsg(string message)
        {
            Toast toast = Toast.MakeText(Context, message, ToastLength.Long);
            toast.SetGravity(GravityFlags.Top, 0, 0);
            toast.Show();

        }
    }
}
