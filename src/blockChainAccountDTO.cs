/*
 * Shapes a JSON payment response for Newtonsoft.Json: sendMoneyDTO holds the top-level fields and
 * nests a transactionJson, which in turn nests an attachment. Every scalar here is a string, so
 * numeric and boolean values arrive as text, and any arithmetic or comparison needs an explicit
 * parse.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace blockchain
{
    class sendMoneyDTO
    {
        public String signatureHash { get; set; }
        public String broadcasted { get; set; }
        public String requestProcessingTime { get; set; }
        public String transactionBytes { get; set; }
        public String errorDescription { get; set; }
        public String errorCode { get; set; }

        /// <summary>
        /// The attribute name equals the property name, so the JSON key stays the default one; a
        /// missing key leaves the nested object null.
        /// </summary>
        [JsonProperty("transactionJson")]
        public transactionJson transactionJson { get; set; }
    }

    class transactionJson
    {
        public String senderPublicKey { get; set; }
        public String signature { get; set; }
        public String feeNQT { get; set; }
        public String type { get; set; }
        public String fullHash { get; set; }
        public String version { get; set; }
        public String phased { get; set; }
        public String ecBlockId { get; set; }

        [JsonProperty("attachment")]
        public attachment attachment { get; set; }
        public String senderRS { get; set; }
        public String subtype { get; set; }
        public String amountNQT { get; set; }
        public String sender { get; set; }
        public String recipientRS { get; set; }
        public String recipient { get; set; }
        public String ecBlockHeight { get; set; }
        public String deadline { get; set; }
        public String transaction { get; set; }
        public String timestamp { get; set; }
        public String height { get; set; }
        public String unsignedTransactionBytes { get; set; }
    }

    class attachment
    {
        /// <summary>
        /// The JSON key contains a dot, which no C# identifier can hold, so this attribute maps it
        /// onto the underscore name.
        /// </summary>
        [JsonProperty("version.OrdinaryPayment")]
        public String version_OrdinaryPayment { get; set; }
    }
}
