/*
 * Talks to the node's HTTP API at setting.node_url and turns its JSON answers into the app's DTOs.
 * Read-only requests go out as GET query strings, and requests carrying the secret phrase as POST
 * forms. Both parse the reply into a JObject, and error() picks out the node's error so it comes
 * back inside the DTO (an Error field, or an account named "Error") rather than as an exception. A
 * failed connection, a non-success HTTP status or a reply that is not JSON is thrown to the
 * caller. Amounts typed in whole units are scaled to integer QNT or NQT strings by toQNT before
 * sending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace blockchain
{
    class money
    {
        private const String DEADLINE = "1440"; //minutes a transaction may wait
        /// <summary>
        /// Static, so every money instance shares one client and its connections, and creating a
        /// new money per call is cheap.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        //read request: GET node_url?requestType=..&name=value..
        private async Task<JObject> get(String requestType, params String[] args)
        {
            String url = setting.node_url + "?requestType=" + requestType;
            // Arguments are name/value pairs. An odd last name is ignored and a null value is sent
            // as empty, e.g. ("account", "123") adds &account=123.
            for (int i = 0; i + 1 < args.Length; i += 2)
                url += "&" + args[i] + "=" + Uri.EscapeDataString(args[i + 1] ?? "");
            // GetStringAsync throws on a non-success status, and Parse throws when the reply is
            // not a JSON object.
            return JObject.Parse(await client.GetStringAsync(url));
        }

        //transaction (or anything carrying the secret phrase): POST form to node_url
        private async Task<JObject> post(String requestType, params String[] args)
        {
            var form = new List<KeyValuePair<String, String>>();
            form.Add(new KeyValuePair<String, String>("requestType", requestType));
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // Null values are left out of the form, which is how optional parameters such as
                // recipientPublicKey are omitted.
                if (args[i + 1] != null)
                    form.Add(new KeyValuePair<String, String>(args[i], args[i + 1]));
            }
            using (var response = await client.PostAsync(setting.node_url, new FormUrlEncodedContent(form)))
            {
                // A non-success status throws HttpRequestException instead of parsing an error
                // page.
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        //node error description, null when the answer is not an error
        private static String error(JObject o)
        {
            // Either key marks an error, so a reply holding only one of them still counts.
            if (o["errorCode"] == null && o["errorDescription"] == null)
                return null;
            // The description is preferred; with only an errorCode the text becomes "Error "
            // followed by that code.
            return (String)o["errorDescription"] ?? ("Error " + (String)o["errorCode"]);
        }

        private static accountDTO toAccount(JObject o)
        {
            String err = error(o);
            // On error the account gets accountRS "Error", the marker getAssetBalance checks, with
            // the message in description.
            if (err != null)
                return new accountDTO { accountRS = "Error", description = err };
            return o.ToObject<accountDTO>();
        }

        //"1.5" units -> "150000000" for 8 decimals; a fraction below one QNT stays and the node rejects it
        private static String toQNT(String value, int decimals)
        {
            // Parsed with the invariant culture, so the dot is the only decimal separator; a null
            // or non-numeric value throws.
            decimal d = decimal.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            // Multiplies by ten, decimals times. Decimal keeps this exact, but a result too large
            // for decimal throws OverflowException.
            for (int i = 0; i < decimals; i++)
                d *= 10;
            // Drops the scale the multiplication keeps: "1.5" with 8 decimals is 150000000.0 here
            // and prints as 150000000.
            if (d == decimal.Truncate(d))
                d = decimal.Truncate(d);
            return d.ToString(CultureInfo.InvariantCulture);
        }

        private static String toNQT(String nxt)
        {
            // Native currency amounts use setting.default_decimal places, so "1" becomes 100000000
            // NQT.
            return toQNT(nxt, setting.default_decimal);
        }

        public async Task<accountDTO> getAccountId(String secretPhrase)
        {
            //posted so that the phrase stays out of URLs
            return toAccount(await post("getAccountId", "secretPhrase", secretPhrase));
        }

        public async Task<accountDTO> getAccount(String accountNo)
        {
            // Node errors come back as the "Error" account from toAccount.
            return toAccount(await get("getAccount", "account", accountNo));
        }

        public async Task<accountDTO> getBalance(String accountNo)
        {
            return toAccount(await get("getBalance", "account", accountNo));
        }

        public async Task<Dictionary<String, AccountAsset>> getAssetBalance(String accountNo)
        {
            //NXT first, then the account's assets, keyed by name; empty on a node error
            var result = new Dictionary<String, AccountAsset>();
            accountDTO balance = await getBalance(accountNo);
            // A node error here yields an empty dictionary, without even the native entry.
            if (balance.accountRS == "Error")
                return result;
            // The native balance is given the same shape as an asset, with its NQT balance as
            // quantity and the default decimals, so callers can list both alike.
            result[setting.default_currency] = new AccountAsset
            {
                assetName = setting.default_currency,
                asset = "",
                decimals = setting.default_decimal,
                quantityQNT = balance.balanceNQT,
                unconfirmedQuantityQNT = balance.unconfirmedBalanceNQT
            };

            // includeAssetInfo=true asks the node to include asset details such as the name this
            // dictionary is keyed by.
            JObject o = await get("getAccountAssets", "account", accountNo, "includeAssetInfo", "true");
            AccountAssetsDTO assets = o.ToObject<AccountAssetsDTO>();
            // On an asset error the result still holds the native entry.
            if (error(o) == null && assets.accountAssets != null)
            {
                foreach (AccountAsset a in assets.accountAssets)
                {
                    // Unnamed assets are skipped and a repeated name keeps the first entry, so no
                    // asset can replace the native one.
                    if (!String.IsNullOrEmpty(a.assetName) && !result.ContainsKey(a.assetName))
                        result[a.assetName] = a;
                }
            }
            return result;
        }

        public async Task<AssetTypeDTO> getAssetList()
        {
            AssetTypeDTO result = (await get("getAllAssets")).ToObject<AssetTypeDTO>();
            // No Error is recorded here; a node error gives an empty asset list.
            result.assets = result.assets ?? new AssetType[0];
            return result;
        }

        public async Task<blockChainTransactionDTO> getBlockChainTransactions(String accountNo)
        {
            JObject o = await get("getBlockchainTransactions", "account", accountNo);
            blockChainTransactionDTO result = o.ToObject<blockChainTransactionDTO>();
            result.Error = error(o);
            // Callers get an empty array rather than null when the node sends none.
            result.transactions = result.transactions ?? new transactionDTO[0];
            return result;
        }

        public async Task<Askorder> getAskOrder(String asset)
        {
            JObject o = await get("getAskOrders", "asset", asset);
            Askorder result = o.ToObject<Askorder>();
            result.Error = error(o);
            result.askOrders = result.askOrders ?? new exgOrder[0];
            return result;
        }

        public async Task<Bidorder> getBidOrder(String asset)
        {
            JObject o = await get("getBidOrders", "asset", asset);
            Bidorder result = o.ToObject<Bidorder>();
            result.Error = error(o);
            result.bidOrders = result.bidOrders ?? new exgOrder[0];
            return result;
        }

        public async Task<Openorder> getAccountOpenOrder(String accountNo)
        {
            //the account's current ask and bid orders in one list
            JObject asks = await get("getAccountCurrentAskOrders", "account", accountNo);
            // Two requests, one after the other; the method fails if either throws.
            JObject bids = await get("getAccountCurrentBidOrders", "account", accountNo);
            exgOrder[] askOrders = asks.ToObject<Askorder>().askOrders ?? new exgOrder[0];
            exgOrder[] bidOrders = bids.ToObject<Bidorder>().bidOrders ?? new exgOrder[0];
            // cancelOrder later maps "ask" to cancelAskOrder and "bid" to cancelBidOrder.
            foreach (exgOrder a in askOrders)
                a.type = "ask";
            foreach (exgOrder b in bidOrders)
                b.type = "bid";
            // Asks come first; when both requests report errors, the ask error is kept.
            return new Openorder
            {
                openOrders = askOrders.Concat(bidOrders).ToArray(),
                Error = error(asks) ?? error(bids)
            };
        }

        public async Task<TradeTransactionDTO> getTradeHistory(String accountNo)
        {
            JObject o = await get("getTrades", "account", accountNo, "includeAssetInfo", "true");
            TradeTransactionDTO result = o.ToObject<TradeTransactionDTO>();
            result.Error = error(o);
            result.trades = result.trades ?? new TradeDTO[0];
            return result;
        }

        /// <summary>
        /// Amounts like "2.5" are sent as 250000000 NQT; an empty or null public key leaves
        /// recipientPublicKey out of the form.
        /// </summary>
        public async Task<sendMoneyDTO> transfer(String toPublicKey, String toAccountNo, String fee, String toAmount, String secretPhrase)
        {
            //amount and fee in NXT
            JObject o = await post("sendMoney",
                "recipient", toAccountNo,
                "amountNQT", toNQT(toAmount),
                "feeNQT", toNQT(fee),
                "deadline", DEADLINE,
                "secretPhrase", secretPhrase,
                "recipientPublicKey", String.IsNullOrEmpty(toPublicKey) ? null : toPublicKey);
            // Unlike the read methods, no error() check is made; the caller reads success or
            // failure from the mapped reply.
            return o.ToObject<sendMoneyDTO>();
        }

        /// <summary>
        /// Quantity is scaled by the asset's decimals and the fee is always setting.transfer_fees;
        /// accountNo and assetName are not sent.
        /// </summary>
        public async Task<TransferAssetResult> transferAsset(String accountNo, String secretPhrase, String toAccountNo, String toPublicKey, String asset, String assetName, String quantity, int decimals)
        {
            //quantity in units of the asset
            JObject o = await post("transferAsset",
                "recipient", toAccountNo,
                "asset", asset,
                "quantityQNT", toQNT(quantity, decimals),
                "feeNQT", toNQT(setting.transfer_fees),
                "deadline", DEADLINE,
                "secretPhrase", secretPhrase,
                "recipientPublicKey", String.IsNullOrEmpty(toPublicKey) ? null : toPublicKey);
            return o.ToObject<TransferAssetResult>();
        }

        //quantity in units, price in NXT per unit -> quantityQNT and priceNQT per QNT
        private async Task<JObject> placeOrder(String requestType, String asset, String quantity, String price, String decimals, String secretPhrase)
        {
            // decimals arrives as text and must be an integer, or this throws.
            int dec = int.Parse(decimals, CultureInfo.InvariantCulture);
            // priceNQT is per QNT, so the price in NXT per unit is scaled by 8 minus the asset's
            // decimals. With 4 decimals, quantity "2" and price "0.5" give quantityQNT 20000 and
            // priceNQT 5000, together 100000000 NQT, that is 1 NXT.
            return await post(requestType,
                "asset", asset,
                "quantityQNT", toQNT(quantity, dec),
                "priceNQT", toQNT(price, setting.default_decimal - dec),
                "feeNQT", toNQT(setting.transfer_fees),
                "deadline", DEADLINE,
                "secretPhrase", secretPhrase);
        }

        public async Task<BidOrderTransactionDTO> placeBidOrder(String asset, String quantity, String price, String decimals, String secretPhrase)
        {
            // Bid and ask differ only in the request type and in the DTO the reply is mapped to.
            return (await placeOrder("placeBidOrder", asset, quantity, price, decimals, secretPhrase)).ToObject<BidOrderTransactionDTO>();
        }

        public async Task<AskOrderTransactionDTO> placeAskOrder(String asset, String quantity, String price, String decimals, String secretPhrase)
        {
            return (await placeOrder("placeAskOrder", asset, quantity, price, decimals, secretPhrase)).ToObject<AskOrderTransactionDTO>();
        }

        public async Task<CancelOrderDTO> cancelOrder(String order, String orderType, String secretPhrase)
        {
            //a sell order is an ask order, anything else a bid order
            bool ask = orderType == "sell" || orderType == "ask";
            // Cancelling is itself a transaction, so it carries the usual fee, deadline and secret
            // phrase.
            JObject o = await post(ask ? "cancelAskOrder" : "cancelBidOrder",
                "order", order,
                "feeNQT", toNQT(setting.transfer_fees),
                "deadline", DEADLINE,
                "secretPhrase", secretPhrase);
            return o.ToObject<CancelOrderDTO>();
        }

        public async Task<bool> appIsPaid(String accountNo)
        {
            //asks the maker's payment service
            String json = await client.GetStringAsync(setting.payment_url + "?account=" + Uri.EscapeDataString(accountNo ?? ""));
            // The reply must be a JSON object; network or parse failures throw.
            JToken paid = JObject.Parse(json)["paid"];
            // Only a JSON boolean true counts as paid; a missing key, the string "true" or any
            // other value gives false.
            return paid != null && paid.Type == JTokenType.Boolean && (bool)paid;
        }
    }
}
