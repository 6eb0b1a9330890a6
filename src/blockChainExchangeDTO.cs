/*
 * Declares Newtonsoft.Json targets for the asset exchange: order-book lists (ask, bid, open),
 * trade history, and the results of placing ask or bid orders or cancelling one. The list wrappers
 * share one exgOrder or TradeDTO record shape. Each placement or cancellation result nests its own
 * transaction JSON type, which nests an attachment with the order-specific fields. Prices and
 * quantities are strings, so callers parse them before doing arithmetic. Failures surface through
 * Error or errorDescription, and a key missing from the response leaves the matching property at
 * its default.
 */
using Newtonsoft.Json;

namespace blockchain
{
    public class Askorder
    {
        /// <summary>
        /// Shares the exgOrder shape with bidOrders and openOrders; stays null when the askOrders
        /// key is absent.
        /// </summary>
        public exgOrder[] askOrders { get; set; }
        public int requestProcessingTime { get; set; }
        /// <summary>
        /// Capitalised Error still binds a lowercase error key, because Newtonsoft.Json falls back
        /// to case-insensitive name matching on read.
        /// </summary>
        public string Error { get; set; }
    }

    public class Bidorder
    {
        public exgOrder[] bidOrders { get; set; }		
        public int requestProcessingTime { get; set; }
        public string Error { get; set; }
    }

    public class Openorder
    {
        public exgOrder[] openOrders { get; set; }		
        public int requestProcessingTime { get; set; }
        public string Error { get; set; }
    }
    public class exgOrder
    {
        public string orderType { get; set; }
        public string quantityQNT { get; set; }
        /// <summary>
        /// Price is kept as a string, so parse it before comparing two orders, since string order
        /// differs from numeric order; for example "9" sorts after "10".
        /// </summary>
        public string priceNQT { get; set; }
        /// <summary>
        /// transactionHeight and transactionIndex are ints, so a JSON value beyond 32 bits fails
        /// the read.
        /// </summary>
        public int transactionHeight { get; set; }
        public string accountRS { get; set; }
        public int transactionIndex { get; set; }
        public string asset { get; set; }
        public string type { get; set; }
        public string account { get; set; }
        public string order { get; set; }
        public int height { get; set; }
        public string assetName { get; set; }
        public int decimals { get; set; }  
    }

    public class TradeTransactionDTO
    {
        /// <summary>
        /// Each element records both counterparties and both originating order ids; null when no
        /// trades key is present.
        /// </summary>
        public TradeDTO[] trades { get; set; }
        public int requestProcessingTime { get; set; }
        public string Error { get; set; }
    }
    public class TradeDTO
    {
        public string seller { get; set; }
        public string quantityQNT { get; set; }
        public string bidOrder { get; set; }
        public string sellerRS { get; set; }
        public string buyer { get; set; }
        public string priceNQT { get; set; }
        public string askOrder { get; set; }
        public string buyerRS { get; set; }
        public string block { get; set; }
        public string asset { get; set; }
        public string assetName { get; set; }
        public int decimals { get; set; }
        /// <summary>
        /// Heights of the ask and bid orders that matched; either stays 0 when its key is missing.
        /// </summary>
        public int askOrderHeight { get; set; }
        public int bidOrderHeight { get; set; }
        public string tradeType { get; set; }
        /// <summary>
        /// Kept as an int, unlike the string amount fields, so it can be compared directly.
        /// </summary>
        public int timestamp { get; set; }
        public int height { get; set; }
    }

    public class BidOrderTransactionDTO
    {
        public string signatureHash { get; set; }
        public string unsignedTransactionBytes { get; set; }
        /// <summary>
        /// Nested transaction; its attachment holds the quantity, price and asset of the bid.
        /// </summary>
        public BidOrderTransactionjson transactionJSON { get; set; }

        public bool broadcasted { get; set; }
        public int requestProcessingTime { get; set; }
        public string transactionBytes { get; set; }
        public string fullHash { get; set; }
        public string transaction { get; set; }
        /// <summary>
        /// This result has both Error and errorDescription, so a failure may populate either,
        /// depending on which key the response uses.
        /// </summary>
        public string Error { get; set; }
        public string errorDescription { get; set; }


    }
    public class BidOrderTransactionjson
    {
        public string senderPublicKey { get; set; }
        public string signature { get; set; }
        public string feeNQT { get; set; }
        public int type { get; set; }
        public string fullHash { get; set; }
        public int version { get; set; }
        public string ecBlockId { get; set; }
        public string signatureHash { get; set; }
        /// <summary>
        /// Bid-specific fields live here, not on the transaction itself; an absent attachment key
        /// leaves it null.
        /// </summary>
        public BidOrderAttachment attachment { get; set; }
        public string senderRS { get; set; }
        public int subtype { get; set; }
        public string amountNQT { get; set; }
        public string sender { get; set; }
        public int ecBlockHeight { get; set; }
        public int deadline { get; set; }
        public string transaction { get; set; }
        public int timestamp { get; set; }
        public int height { get; set; }
    }

    public class BidOrderAttachment
    {
        public string quantityQNT { get; set; }
        public string priceNQT { get; set; }
        public string asset { get; set; }
        public int versionBidOrderPlacement { get; set; }
    }

    public class AskOrderTransactionDTO
    {
        /// <summary>
        /// Unlike BidOrderTransactionDTO, this result has no signatureHash, fullHash, transaction
        /// or transactionBytes, so Newtonsoft.Json's default handling ignores any such keys in the
        /// response.
        /// </summary>
        public AskOrderTransactionjson transactionJSON { get; set; }
        public string unsignedTransactionBytes { get; set; }
        public bool broadcasted { get; set; }
        public int requestProcessingTime { get; set; }
        public string Error { get; set; }
        public string errorDescription { get; set; }
    }
    public class AskOrderTransactionjson {
        public string senderPublicKey { get; set; }
        public string feeNQT { get; set; }
        public int type { get; set; }
        public int version { get; set; }
        public bool phased { get; set; }
        public string ecBlockId { get; set; }
        public AskOrderAttachment attachment { get; set; }
        public string senderRS { get; set; }
        public int subtype { get; set; }
        public string amountNQT { get; set; }
        public string sender { get; set; }
        public int ecBlockHeight { get; set; }
        public int deadline { get; set; }
        public int timestamp { get; set; }
        public int height { get; set; }
    }
    public class AskOrderAttachment
    {
        public int versionAskOrderPlacement { get; set; }
        public string quantityQNT { get; set; }
        public string priceNQT { get; set; }
        public string asset { get; set; }
    }

    public class CancelOrderDTO
    {
        public CancelOrderTransactionjson transactionJSON { get; set; }
        public string unsignedTransactionBytes { get; set; }
        public bool broadcasted { get; set; }
        public int requestProcessingTime { get; set; }
        public string Error { get; set; }
        public string errorDescription { get; set; }
    }
    public class CancelOrderTransactionjson
    {
        public string senderPublicKey { get; set; }
        public string feeNQT { get; set; }
        public int type { get; set; }
        public int version { get; set; }
        public bool phased { get; set; }
        public string ecBlockId { get; set; }
        public CancelOrderAttachment attachment { get; set; }
        public string senderRS { get; set; }
        public int subtype { get; set; }
        public string amountNQT { get; set; }
        public string sender { get; set; }
        public int ecBlockHeight { get; set; }
        public int deadline { get; set; }
        public int timestamp { get; set; }
        public int height { get; set; }
    }
    public class CancelOrderAttachment
    {
        /// <summary>
        /// Both version keys are declared so one type serves bid and ask cancellations; the one
        /// absent from a response stays 0.
        /// </summary>
        public int versionBidOrderCancellation { get; set; }
        public int versionAskOrderCancellation { get; set; }
        /// <summary>
        /// Id of the order being cancelled, held as a string like exgOrder.order.
        /// </summary>
        public string order { get; set; }
    }

}
