/*
 * Plain data holder pairing an account number and secret phrase with two configuration-name
 * strings.
 */
using System;

namespace blockchain
{
    class accountConfigDTO
    {
        public String accountNo { get; set; }
        public String secretPhrase { get; set; }
        public String accountNoConfigName { get; set; }
        public String secretPhraseConfigName { get; set; }
    }
}
