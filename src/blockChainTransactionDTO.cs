/*
 * Declares the Newtonsoft.Json target for a transaction list: blockChainTransactionDTO wraps an
 * array of transactionDTO, each nesting a blockChainAttachment and possibly an encrypted-message
 * object. blockChainAttachment gathers the fields of many attachment kinds into one class, such as
 * payments, asset transfers, messages, polls, phasing and order placement, so a single array can
 * hold mixed transactions. For any one transaction only the keys it actually sends are filled;
 * every other attachment property stays null, zero or false.
 */
using Newtonsoft.Json;

namespace blockchain
{
    public class blockChainTransactionDTO
    {
        public int requestProcessingTime { get; set; }
        [JsonProperty("transactions")]
        public transactionDTO[] transactions { get; set; }
        public string Error { get; set; }
    }

    public class transactionDTO
    {
        public string signature { get; set; }
        public int transactionIndex { get; set; }
        public int type { get; set; }
        public bool phased { get; set; }
        public string ecBlockId { get; set; }
        public string signatureHash { get; set; }

        [JsonProperty("attachment")]
        public blockChainAttachment attachment { get; set; }
        public string senderRS { get; set; }
        public int subtype { get; set; }
        public string amountNQT { get; set; }
        public string recipientRS { get; set; }
        public string block { get; set; }
        public int blockTimestamp { get; set; }
        public int deadline { get; set; }
        public int timestamp { get; set; }
        public int height { get; set; }
        public string senderPublicKey { get; set; }
        public string feeNQT { get; set; }
        /// <summary>
        /// An int, so a count beyond the 32-bit range fails deserialization; stays 0 when the key
        /// is missing.
        /// </summary>
        public int confirmations { get; set; }
        public string fullHash { get; set; }
        public int version { get; set; }
        public string sender { get; set; }
        public string recipient { get; set; }
        public int ecBlockHeight { get; set; }
        public string transaction { get; set; }          
    }

    public class blockChainAttachment
    {
        /// <summary>
        /// Only keys present in a given attachment are filled; a version* int of 0 means its key
        /// was absent or was sent as 0, and the two cannot be told apart.
        /// </summary>
        public string property { get; set; }
        public string value { get; set; }
        public int versionAccountProperty { get; set; }
        public int versionOrdinaryPayment { get; set; }
        public int versionPublicKeyAnnouncement { get; set; }
        public string recipientPublicKey { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int versionAccountInfo { get; set; }
        public int versionAssetTransfer { get; set; }
        public string quantityQNT { get; set; }
        public string asset { get; set; }
        public string assetName { get; set; }
        public int decimals { get; set; }
        [JsonProperty("encryptedMessage")]
        public blockChainEncryptedmessage encryptedMessage { get; set; }

        public int versionPrunableEncryptedMessage { get; set; }
        public int versionArbitraryMessage { get; set; }
        public string encryptedMessageHash { get; set; }
        public int versionPrunablePlainMessage { get; set; }
        public bool messageIsText { get; set; }
        public string messageHash { get; set; }
        public string message { get; set; }
        public int versionAssetDelete { get; set; }
        public int versionEffectiveBalanceLeasing { get; set; }
        public int period { get; set; }
        public int versionAccountPropertyDelete { get; set; }
        /// <summary>
        /// Typed as a string like priceNQT in the exchange DTOs, so it needs the same parse before
        /// numeric use.
        /// </summary>
        public string priceNQT { get; set; }
        public int versionBidOrderPlacement { get; set; }
        public int phasingFinishHeight { get; set; }
        public string phasingHolding { get; set; }
        public string phasingQuorum { get; set; }
        public int versionPhasing { get; set; }
        /// <summary>
        /// phasingWhitelist and options stay null when absent, so readers check them before
        /// iterating.
        /// </summary>
        public string[] phasingWhitelist { get; set; }
        public string phasingMinBalance { get; set; }
        public int phasingMinBalanceModel { get; set; }
        public int phasingVotingModel { get; set; }
        public int minRangeValue { get; set; }
        public int votingModel { get; set; }
        public int minNumberOfOptions { get; set; }
        public string holding { get; set; }
        public string minBalance { get; set; }
        public int finishHeight { get; set; }
        public string[] options { get; set; }
        public int maxNumberOfOptions { get; set; }
        public int minBalanceModel { get; set; }
        public int versionPollCreation { get; set; }
        public int maxRangeValue { get; set; }
        public int versionAskOrderPlacement { get; set; }
    }

    public class blockChainEncryptedmessage
    {
        /// <summary>
        /// data and nonce are kept as the received strings; no decoding happens in this type.
        /// </summary>
        public string data { get; set; }
        public string nonce { get; set; }
        /// <summary>
        /// isText and isCompressed default to false when their keys are missing.
        /// </summary>
        public bool isText { get; set; }
        public bool isCompressed { get; set; }
    }
}
