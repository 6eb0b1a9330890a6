// Stand-in for the NXT node: accounts, assets, the asset exchange and the recorded transactions and
// trades, answering the NXT HTTP API's request types in the shapes the real node gives.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace nxt
{
    class NxtError : Exception
    {
        public int Code;
        public NxtError(int code, string description) : base(description) { Code = code; }
    }

    class Account
    {
        public ulong Id;
        public string Name, PublicKey;
        public long Balance, Unconfirmed; // NQT; unconfirmed is what bid orders have not locked
        public Dictionary<ulong, long[]> Assets = new Dictionary<ulong, long[]>(); // asset -> { quantityQNT, unconfirmedQuantityQNT }
    }

    class Asset
    {
        public ulong Id, Issuer;
        public string Name, Description;
        public int Decimals;
        public long Quantity;
    }

    class Order
    {
        public ulong Id, Account, Asset;
        public bool IsAsk;
        public long Quantity, Price; // QNT left, NQT per QNT
        public int Height;
    }

    class Ledger
    {
        public static readonly DateTime Epoch = new DateTime(2013, 11, 24, 12, 0, 0, DateTimeKind.Utc);
        const long MinFee = 100000000, MaxNQT = 100000000000000000, MaxQNT = 1000000000000000000;
        static readonly string[] Posted = { "sendMoney", "transferAsset", "placeAskOrder", "placeBidOrder", "cancelAskOrder", "cancelBidOrder" };

        readonly Dictionary<ulong, Account> accounts = new Dictionary<ulong, Account>();
        readonly Dictionary<ulong, Asset> assets = new Dictionary<ulong, Asset>();
        readonly List<Order> orders = new List<Order>();
        readonly List<JObject> transactions = new List<JObject>(); // oldest first
        readonly List<JObject> trades = new List<JObject>();
        int height;
        NameValueCollection args;

        public Ledger(string genesisJson)
        {
            JObject g = JObject.Parse(genesisJson);
            var byName = new Dictionary<string, Account>();
            foreach (JObject a in g["accounts"])
            {
                string key = Keys.PublicKey((string)a["secretPhrase"]);
                var acc = new Account { Id = Keys.IdOfPublicKey(key), Name = (string)a["name"], PublicKey = key };
                acc.Balance = acc.Unconfirmed = ToUnits((decimal)a["balanceNXT"], 8);
                accounts[acc.Id] = acc;
                byName[acc.Name] = acc;
            }
            var assetByName = new Dictionary<string, Asset>();
            foreach (JObject a in g["assets"])
            {
                string name = (string)a["name"];
                // The asset id is derived from the asset's name. On the real node, an asset's id
                // is the id of the transaction that issued it.
                var asset = new Asset { Id = Hash64("asset:" + name), Name = name, Description = (string)a["description"], Decimals = (int)a["decimals"], Issuer = byName[(string)a["issuer"]].Id };
                assets[asset.Id] = asset;
                assetByName[name] = asset;
            }
            foreach (JObject a in g["accounts"])
            {
                foreach (JProperty h in ((JObject)a["assets"] ?? new JObject()).Properties())
                {
                    Asset asset = assetByName[h.Name];
                    long q = ToUnits((decimal)h.Value, asset.Decimals);
                    Holding(byName[(string)a["name"]], asset.Id)[0] += q;
                    Holding(byName[(string)a["name"]], asset.Id)[1] += q;
                    asset.Quantity += q;
                }
            }
            foreach (JObject o in g["orders"] ?? new JArray()) // placed as the maker's transactions, without fee
            {
                Asset asset = assetByName[(string)o["asset"]];
                PlaceOrder(byName[(string)o["account"]], asset, (string)o["type"] == "ask",
                    ToUnits((decimal)o["quantity"], asset.Decimals), ToUnits((decimal)o["price"], 8 - asset.Decimals), 0, 1440);
            }
        }

        static long ToUnits(decimal value, int decimals)
        {
            for (int i = 0; i < decimals; i++)
                value *= 10;
            return (long)value;
        }

        static ulong Hash64(string text)
        {
            return BinaryPrimitives.ReadUInt64LittleEndian(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        static int Now()
        {
            return (int)(DateTime.UtcNow - Epoch).TotalSeconds;
        }

        public static JObject Error(int code, string description)
        {
            return new JObject { ["errorCode"] = code, ["errorDescription"] = description };
        }

        public JObject Handle(NameValueCollection parameters, bool isPost)
        {
            args = parameters;
            string requestType = args["requestType"] ?? "";
            try
            {
                if (Posted.Contains(requestType) && !isPost)
                    return Error(1, "This request is only accepted using POST!");
                JObject answer = Dispatch(requestType);
                // The real node reports here the milliseconds it spent on the request. This stub
                // always reports 0.
                answer["requestProcessingTime"] = 0;
                return answer;
            }
            catch (NxtError e)
            {
                return Error(e.Code, e.Message);
            }
        }

        JObject Dispatch(string requestType)
        {
            switch (requestType)
            {
                case "getAccountId":
                    {
                        string key = Keys.PublicKey(Phrase());
                        ulong id = Keys.IdOfPublicKey(key);
                        return new JObject { ["account"] = id.ToString(), ["accountRS"] = Keys.RS(id), ["publicKey"] = key };
                    }
                case "getAccount":
                    {
                        Account a = Find(AccountParam("account"));
                        if (a == null)
                            throw new NxtError(5, "Unknown account");
                        JObject j = BalanceJson(a);
                        j["account"] = a.Id.ToString();
                        j["accountRS"] = Keys.RS(a.Id);
                        if (a.PublicKey != null)
                            j["publicKey"] = a.PublicKey;
                        if (a.Name != null)
                            j["name"] = a.Name;
                        return j;
                    }
                case "getBalance": // an account never seen has nothing, as on the real node
                    return BalanceJson(Find(AccountParam("account")) ?? new Account());
                case "getAccountAssets":
                    {
                        Account a = Find(AccountParam("account"));
                        var list = new JArray();
                        foreach (Asset asset in assets.Values)
                        {
                            long[] h = null;
                            if (a != null && a.Assets.TryGetValue(asset.Id, out h) && (h[0] > 0 || h[1] > 0))
                                list.Add(new JObject { ["asset"] = asset.Id.ToString(), ["assetName"] = asset.Name, ["decimals"] = asset.Decimals,
                                    ["quantityQNT"] = h[0].ToString(), ["unconfirmedQuantityQNT"] = h[1].ToString() });
                        }
                        return new JObject { ["accountAssets"] = list };
                    }
                case "getAllAssets":
                    return new JObject { ["assets"] = new JArray(assets.Values.Select(a => new JObject {
                        ["asset"] = a.Id.ToString(), ["name"] = a.Name, ["description"] = a.Description, ["decimals"] = a.Decimals,
                        ["account"] = a.Issuer.ToString(), ["accountRS"] = Keys.RS(a.Issuer),
                        ["quantityQNT"] = a.Quantity.ToString(), ["initialQuantityQNT"] = a.Quantity.ToString() })) };
                case "getBlockchainTransactions":
                    {
                        // Only the account filter is applied. The real node's other parameters for
                        // this request, such as firstIndex and lastIndex for paging, are ignored.
                        string id = AccountParam("account").ToString();
                        var list = transactions.Where(t => (string)t["sender"] == id || (string)t["recipient"] == id).Reverse().Select(t =>
                        {
                            var j = (JObject)t.DeepClone();
                            // The block id is a hash of the height alone. The real node takes it
                            // from the block's own hash.
                            j["block"] = Hash64("block:" + (int)t["height"]).ToString();
                            j["blockTimestamp"] = t["timestamp"];
                            j["confirmations"] = height - (int)t["height"];
                            j["transactionIndex"] = 0;
                            return j;
                        });
                        return new JObject { ["transactions"] = new JArray(list) };
                    }
                case "getAskOrders":
                case "getBidOrders":
                    {
                        bool ask = requestType == "getAskOrders";
                        Asset asset = AssetParam();
                        var book = orders.Where(o => o.Asset == asset.Id && o.IsAsk == ask);
                        book = ask ? book.OrderBy(o => o.Price).ThenBy(o => o.Height) : book.OrderByDescending(o => o.Price).ThenBy(o => o.Height);
                        return new JObject { [ask ? "askOrders" : "bidOrders"] = new JArray(book.Select(OrderJson)) };
                    }
                case "getAccountCurrentAskOrders":
                case "getAccountCurrentBidOrders":
                    {
                        bool ask = requestType == "getAccountCurrentAskOrders";
                        ulong id = AccountParam("account");
                        string asset = args["asset"];
                        var mine = orders.Where(o => o.Account == id && o.IsAsk == ask && (string.IsNullOrEmpty(asset) || o.Asset.ToString() == asset));
                        return new JObject { [ask ? "askOrders" : "bidOrders"] = new JArray(mine.OrderByDescending(o => o.Height).Select(OrderJson)) };
                    }
                case "getTrades":
                    {
                        string account = string.IsNullOrEmpty(args["account"]) ? null : AccountParam("account").ToString();
                        string asset = args["asset"];
                        if (account == null && string.IsNullOrEmpty(asset))
                            throw new NxtError(3, "\"account\" not specified");
                        var list = trades.Where(t => (account == null || (string)t["seller"] == account || (string)t["buyer"] == account)
                            && (string.IsNullOrEmpty(asset) || (string)t["asset"] == asset)).Reverse();
                        return new JObject { ["trades"] = new JArray(list) };
                    }
                case "sendMoney":
                    {
                        ulong to = AccountParam("recipient");
                        long amount = Number("amountNQT", 1, MaxNQT);
                        long fee = Fee();
                        Account sender = Sender();
                        string key = RecipientKey(to);
                        Spend(sender, checked(amount + fee));
                        Account recipient = Known(to);
                        recipient.Balance += amount;
                        recipient.Unconfirmed += amount;
                        var attachment = new JObject { ["version.OrdinaryPayment"] = 1 };
                        if (key != null)
                        {
                            recipient.PublicKey = key;
                            attachment["version.PublicKeyAnnouncement"] = 1;
                            attachment["recipientPublicKey"] = key;
                        }
                        return Answer(Record(sender, 0, 0, recipient, amount, fee, attachment));
                    }
                case "transferAsset":
                    {
                        ulong to = AccountParam("recipient");
                        Asset asset = AssetParam();
                        long quantity = Number("quantityQNT", 1, MaxQNT);
                        long fee = Fee();
                        Account sender = Sender();
                        string key = RecipientKey(to);
                        long[] from = Holding(sender, asset.Id);
                        if (from[1] < quantity)
                            throw new NxtError(6, "Not enough funds");
                        Spend(sender, fee);
                        from[0] -= quantity;
                        from[1] -= quantity;
                        Account recipient = Known(to);
                        if (key != null)
                            recipient.PublicKey = key;
                        Holding(recipient, asset.Id)[0] += quantity;
                        Holding(recipient, asset.Id)[1] += quantity;
                        var attachment = new JObject { ["version.AssetTransfer"] = 1, ["asset"] = asset.Id.ToString(), ["quantityQNT"] = quantity.ToString() };
                        return Answer(Record(sender, 2, 1, recipient, 0, fee, attachment));
                    }
                case "placeAskOrder":
                case "placeBidOrder":
                    {
                        Asset asset = AssetParam();
                        long quantity = Number("quantityQNT", 1, MaxQNT);
                        long price = Number("priceNQT", 1, MaxNQT);
                        long fee = Fee();
                        return Answer(PlaceOrder(Sender(), asset, requestType == "placeAskOrder", quantity, price, fee, Deadline()));
                    }
                case "cancelAskOrder":
                case "cancelBidOrder":
                    {
                        bool ask = requestType == "cancelAskOrder";
                        string value = args["order"];
                        if (string.IsNullOrWhiteSpace(value))
                            throw new NxtError(3, "\"order\" not specified");
                        if (!ulong.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong orderId))
                            throw new NxtError(4, "Incorrect \"order\"");
                        long fee = Fee();
                        Account sender = Sender();
                        Order order = orders.FirstOrDefault(o => o.Id == orderId && o.IsAsk == ask);
                        if (order == null)
                            throw new NxtError(5, "Unknown order");
                        if (order.Account != sender.Id)
                            throw new NxtError(4, "Incorrect \"order\": it belongs to another account");
                        Spend(sender, fee);
                        orders.Remove(order);
                        if (ask)
                            Holding(sender, order.Asset)[1] += order.Quantity;
                        else
                            sender.Unconfirmed += order.Quantity * order.Price;
                        var attachment = new JObject { [ask ? "version.AskOrderCancellation" : "version.BidOrderCancellation"] = 1, ["order"] = order.Id.ToString() };
                        return Answer(Record(sender, 2, ask ? 4 : 5, null, 0, fee, attachment));
                    }
                default:
                    throw new NxtError(1, "Incorrect request");
            }
        }

        // ---- parameters

        string Phrase()
        {
            string phrase = args["secretPhrase"];
            if (string.IsNullOrWhiteSpace(phrase))
                throw new NxtError(4, "Incorrect secretPhrase: not specified");
            return phrase;
        }

        /// <summary>
        /// Only a secretPhrase names the sender here. The real node also accepts a publicKey alone,
        /// and then answers with an unsigned transaction that it does not broadcast.
        /// </summary>
        Account Sender()
        {
            string key = Keys.PublicKey(Phrase());
            Account a = Find(Keys.IdOfPublicKey(key));
            if (a == null) // never funded
                throw new NxtError(6, "Not enough funds");
            a.PublicKey = key;
            return a;
        }

        ulong AccountParam(string name)
        {
            string value = args[name];
            if (string.IsNullOrWhiteSpace(value))
                throw new NxtError(3, "\"" + name + "\" not specified");
            if (!Keys.TryParseAccount(value, out ulong id))
                throw new NxtError(4, "Incorrect \"" + name + "\"");
            return id;
        }

        string RecipientKey(ulong recipient)
        {
            string key = args["recipientPublicKey"];
            if (string.IsNullOrWhiteSpace(key))
                return null;
            key = key.Trim().ToLowerInvariant();
            if (key.Length != 64 || !key.All(Uri.IsHexDigit) || Keys.IdOfPublicKey(key) != recipient)
                throw new NxtError(4, "Incorrect \"recipientPublicKey\"");
            return key;
        }

        Asset AssetParam()
        {
            string value = args["asset"];
            if (string.IsNullOrWhiteSpace(value))
                throw new NxtError(3, "\"asset\" not specified");
            if (!ulong.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong id))
                throw new NxtError(4, "Incorrect \"asset\"");
            if (!assets.TryGetValue(id, out Asset asset))
                throw new NxtError(5, "Unknown asset");
            return asset;
        }

        long Number(string name, long min, long max)
        {
            string value = args[name];
            if (string.IsNullOrWhiteSpace(value))
                throw new NxtError(3, "\"" + name + "\" not specified");
            if (!long.TryParse(value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long n) || n < min || n > max)
                throw new NxtError(4, "Incorrect \"" + name + "\"");
            return n;
        }

        long Fee()
        {
            long fee = Number("feeNQT", 0, MaxNQT);
            if (fee < MinFee)
                throw new NxtError(4, "Incorrect \"feeNQT\" (at least " + MinFee + ")");
            Deadline();
            return fee;
        }

        int Deadline()
        {
            return string.IsNullOrWhiteSpace(args["deadline"]) ? 1440 : (int)Number("deadline", 1, 1440);
        }

        // ---- state

        Account Find(ulong id)
        {
            accounts.TryGetValue(id, out Account a);
            return a;
        }

        Account Known(ulong id) // an account becomes known when it receives something
        {
            Account a = Find(id);
            if (a == null)
                accounts[id] = a = new Account { Id = id };
            return a;
        }

        static long[] Holding(Account a, ulong asset)
        {
            if (!a.Assets.TryGetValue(asset, out long[] h))
                a.Assets[asset] = h = new long[2];
            return h;
        }

        static void Spend(Account a, long nqt)
        {
            if (a.Unconfirmed < nqt)
                throw new NxtError(6, "Not enough funds");
            a.Balance -= nqt;
            a.Unconfirmed -= nqt;
        }

        JObject PlaceOrder(Account sender, Asset asset, bool ask, long quantity, long price, long fee, int deadline)
        {
            long locked;
            try
            {
                locked = ask ? 0 : checked(quantity * price);
                checked { _ = fee + locked; }
            }
            catch (OverflowException)
            {
                throw new NxtError(4, "Incorrect \"priceNQT\"");
            }
            long[] h = Holding(sender, asset.Id);
            if (sender.Unconfirmed < fee + locked || (ask && h[1] < quantity))
                throw new NxtError(6, "Not enough funds");
            Spend(sender, fee);
            if (ask)
                h[1] -= quantity;
            else
                sender.Unconfirmed -= locked;
            var attachment = new JObject { [ask ? "version.AskOrderPlacement" : "version.BidOrderPlacement"] = 1,
                ["asset"] = asset.Id.ToString(), ["quantityQNT"] = quantity.ToString(), ["priceNQT"] = price.ToString() };
            JObject tx = Record(sender, 2, ask ? 2 : 3, null, 0, fee, attachment, deadline);
            var taker = new Order { Id = ulong.Parse((string)tx["transaction"]), Account = sender.Id, Asset = asset.Id, IsAsk = ask, Quantity = quantity, Price = price, Height = height };
            Match(taker, asset);
            return tx;
        }

        // a crossing order trades at the resting order's price, best price first, then oldest
        void Match(Order taker, Asset asset)
        {
            var book = orders.Where(o => o.Asset == taker.Asset && o.IsAsk != taker.IsAsk && (taker.IsAsk ? o.Price >= taker.Price : o.Price <= taker.Price));
            book = (taker.IsAsk ? book.OrderByDescending(o => o.Price) : book.OrderBy(o => o.Price)).ThenBy(o => o.Height);
            foreach (Order resting in book.ToList())
            {
                if (taker.Quantity == 0)
                    break;
                long q = Math.Min(taker.Quantity, resting.Quantity), cost = q * resting.Price;
                Order ask = taker.IsAsk ? taker : resting, bid = taker.IsAsk ? resting : taker;
                Account seller = accounts[ask.Account], buyer = accounts[bid.Account];
                Holding(seller, asset.Id)[0] -= q; // was locked by the ask
                seller.Balance += cost;
                seller.Unconfirmed += cost;
                Holding(buyer, asset.Id)[0] += q;
                Holding(buyer, asset.Id)[1] += q;
                buyer.Balance -= cost;
                buyer.Unconfirmed += q * bid.Price - cost; // the bid locked its own price
                taker.Quantity -= q;
                resting.Quantity -= q;
                if (resting.Quantity == 0)
                    orders.Remove(resting);
                trades.Add(new JObject
                {
                    ["seller"] = seller.Id.ToString(), ["sellerRS"] = Keys.RS(seller.Id),
                    ["buyer"] = buyer.Id.ToString(), ["buyerRS"] = Keys.RS(buyer.Id),
                    ["quantityQNT"] = q.ToString(), ["priceNQT"] = resting.Price.ToString(),
                    ["askOrder"] = ask.Id.ToString(), ["bidOrder"] = bid.Id.ToString(),
                    ["askOrderHeight"] = ask.Height, ["bidOrderHeight"] = bid.Height,
                    ["asset"] = asset.Id.ToString(), ["assetName"] = asset.Name, ["name"] = asset.Name, ["decimals"] = asset.Decimals,
                    ["tradeType"] = taker.IsAsk ? "sell" : "buy",
                    ["block"] = Hash64("block:" + height).ToString(), ["height"] = height, ["timestamp"] = Now()
                });
            }
            if (taker.Quantity > 0)
                orders.Add(taker);
        }

        JObject Record(Account sender, int type, int subtype, Account recipient, long amount, long fee, JObject attachment, int deadline = -1)
        {
            // Each transaction gets a block of its own and takes effect at once, balances,
            // holdings and order matching included. On the real node, a broadcast transaction
            // waits unconfirmed until a forged block includes it.
            height++;
            int now = Now();
            // The id is the first 8 bytes of the full hash, read little-endian, as on the real
            // node. Here the hash covers the height, sender, type and subtype rather than the
            // signed transaction bytes, so two requests alike in these fields give different ids
            // only because the height differs.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(height + ":" + sender.Id + ":" + type + ":" + subtype));
            var tx = new JObject
            {
                ["transaction"] = BinaryPrimitives.ReadUInt64LittleEndian(hash).ToString(),
                ["fullHash"] = Convert.ToHexString(hash).ToLowerInvariant(),
                ["type"] = type, ["subtype"] = subtype, ["version"] = 1, ["phased"] = false,
                ["timestamp"] = now, ["deadline"] = deadline < 0 ? Deadline() : deadline,
                ["senderPublicKey"] = sender.PublicKey, ["sender"] = sender.Id.ToString(), ["senderRS"] = Keys.RS(sender.Id),
                ["amountNQT"] = amount.ToString(), ["feeNQT"] = fee.ToString(), ["height"] = height, ["attachment"] = attachment
            };
            if (recipient != null)
            {
                tx["recipient"] = recipient.Id.ToString();
                tx["recipientRS"] = Keys.RS(recipient.Id);
            }
            transactions.Add(tx);
            return tx;
        }

        static JObject Answer(JObject tx)
        {
            // The real node's answer also carries the transaction's bytes and its signature, which
            // this answer lacks.
            return new JObject { ["transactionJSON"] = tx.DeepClone(), ["broadcasted"] = true, ["transaction"] = tx["transaction"], ["fullHash"] = tx["fullHash"] };
        }

        // ---- answers

        static JObject BalanceJson(Account a)
        {
            // The guaranteed and effective balances follow the current balance at once, and the
            // forged balance is always 0. On the real node, these depend on how many blocks have
            // confirmed the funds and on forging.
            return new JObject { ["balanceNQT"] = a.Balance.ToString(), ["unconfirmedBalanceNQT"] = a.Unconfirmed.ToString(),
                ["forgedBalanceNQT"] = "0", ["guaranteedBalanceNQT"] = a.Balance.ToString(), ["effectiveBalanceNXT"] = a.Balance / 100000000 };
        }

        JObject OrderJson(Order o)
        {
            Asset asset = assets[o.Asset];
            return new JObject
            {
                ["order"] = o.Id.ToString(), ["asset"] = o.Asset.ToString(), ["assetName"] = asset.Name, ["decimals"] = asset.Decimals,
                ["account"] = o.Account.ToString(), ["accountRS"] = Keys.RS(o.Account),
                ["quantityQNT"] = o.Quantity.ToString(), ["priceNQT"] = o.Price.ToString(),
                ["type"] = o.IsAsk ? "ask" : "bid", ["height"] = o.Height, ["transactionHeight"] = o.Height, ["transactionIndex"] = 0
            };
        }
    }
}
