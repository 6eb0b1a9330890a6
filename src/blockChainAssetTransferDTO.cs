/*
 * Declares Newtonsoft.Json targets for asset queries and asset transfers: AssetTypeDTO and
 * AccountAssetsDTO wrap arrays of per-asset records, and TransferAssetResult nests
 * TransferTransactionjson, which nests TransferAttachment. Amount fields are strings while
 * counters, heights and times are ints, so a JSON number outside the 32-bit range in an int field
 * makes deserialization fail. Keys absent from a response leave their properties at null, zero or
 * false.
 */
using System;
using Newtonsoft.Json;

namespace blockchain
{
    public class AssetTypeDTO
    {
        /// <summary>
        /// Stays null when the response has no assets key, so readers check it before iterating.
        /// </summary>
        public AssetType[] assets { get; set; }
        public int requestProcessingTime { get; set; }
        public String errorCode { get; set; }
        public String errorDescription { get; set; }
    }

    public class AssetType
    {
        public string initialQuantityQNT { get; set; }
        public string quantityQNT { get; set; }
        public string accountRS { get; set; }
        public int decimals { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        [JsonProperty("asset")]
        public string asset { get; set; }
        public string account { get; set; }
    }

    public class AccountAssetsDTO
    {
        [JsonProperty("accountAssets")]
        public AccountAsset[] accountAssets { get; set; }
        public int requestProcessingTime { get; set; }
        public String errorCode { get; set; }
        public String errorDescription { get; set; }
    }

    public class AccountAsset
    {
        public string quantityQNT { get; set; }
        public string unconfirmedQuantityQNT { get; set; }
        public string asset { get; set; }
        public string assetName { get; set; }
        public int decimals { get; set; }

    }

    public class TransferAssetResult
    {
        public String signatureHash { get; set; }
        public String unsignedTransactionBytes { get; set; }
        public TransferTransactionjson transactionJSON { get; set; }
        /// <summary>
        /// Typed as bool here, unlike the string broadcasted in sendMoneyDTO, so a JSON true or
        /// false binds directly.
        /// </summary>
        public bool broadcasted { get; set; }
        public Int32 requestProcessingTime { get; set; }
        public String transactionBytes { get; set; }
        public String fullHash { get; set; }
        public String transaction { get; set; }
        public String errorCode { get; set; }
        public String errorDescription { get; set; }
    }

    public class TransferTransactionjson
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
        /// Holds the quantity and asset id of the transfer; an absent attachment key leaves this
        /// null.
        /// </summary>
        public TransferAttachment attachment { get; set; }
        public string senderRS { get; set; }
        public int subtype { get; set; }
        public string amountNQT { get; set; }
        public string sender { get; set; }
        public string recipientRS { get; set; }
        public string recipient { get; set; }
        public int ecBlockHeight { get; set; }
        public int deadline { get; set; }
        public string transaction { get; set; }
        public int timestamp { get; set; }
        public int height { get; set; }
    }

    public class TransferAttachment
    {
        /// <summary>
        /// Stays 0 when the key is absent, which this type cannot tell apart from a sent 0.
        /// </summary>
        public int versionAssetTransfer { get; set; }
        public string quantityQNT { get; set; }
        public string asset { get; set; }
    }

}
