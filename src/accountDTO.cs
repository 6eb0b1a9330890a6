/*
 * Holds an account's fields as strings and writes them out by hand as flat JSON objects whose
 * values are all quoted strings, either balances only or the whole record; on any exception a
 * method returns an empty string instead.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace blockchain
{
    class accountDTO
    {
        public String account { get; set; }
        public String accountRS { get; set; }
        public String name { get; set; }
        public String description { get; set; }
        public String publicKey { get; set; }
        public String unconfirmedBalanceNQT { get; set; }
        public String forgedBalanceNQT { get; set; }
        public String balanceNQT { get; set; }
        public String requestProcessingTime { get; set; }
        

        /// <summary>
        /// Balance fields go into the text as they are, without passing through esc.
        /// </summary>
        public String getAccountBalanceJSON()
        {
            string result = "";
            try
            {
                // Doubled braces in the format string become literal { and }.
                result = String.Format("{{\"unconfirmedBalanceNQT\":\"{0}\",\"forgedBalanceNQT\":\"{1}\",\"balanceNQT\":\"{2}\",\"requestProcessingTime\":\"{3}\"}}", unconfirmedBalanceNQT, forgedBalanceNQT, balanceNQT, requestProcessingTime);
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        public String getAccountJSON()
        {
            string result = "";
            try
            {
                // Each value passes through esc, so quotes or backslashes in a name or description
                // still leave valid JSON.
                result = String.Format("{{\"account\":\"{0}\",\"accountRS\":\"{1}\",\"name\":\"{2}\",\"description\":\"{3}\",\"publicKey\":\"{4}\",\"unconfirmedBalanceNQT\":\"{5}\",\"forgedBalanceNQT\":\"{6}\",\"balanceNQT\":\"{7}\",\"requestProcessingTime\":\"{8}\"}}", esc(account), esc(accountRS), esc(name), esc(description), esc(publicKey), esc(unconfirmedBalanceNQT), esc(forgedBalanceNQT), esc(balanceNQT), esc(requestProcessingTime));
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// A null value is written as an empty string.
        /// </summary>
        private static String esc(String value)
        {
            //the value as it stands between quotes in JSON
            String quoted = JsonConvert.ToString(value ?? "");
            // Drops the quotes JsonConvert puts around the value, so a"b becomes "a\"b" and then
            // a\"b.
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
