// Stand-in for the NXT node: how the stand-in derives keys, account ids and NXT-XXXX-XXXX-XXXX-XXXXX
// account names. Not NXT's Curve25519 keys nor its Reed-Solomon names, only the same shapes.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace nxt
{
    public static class Keys
    {
        const string Alphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

        // public key = SHA-256 of the UTF-8 secret phrase, as lower-case hex
        public static string PublicKey(string secretPhrase)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(secretPhrase))).ToLowerInvariant();
        }

        // account id = first 8 bytes of SHA-256 of the public key, unsigned little-endian
        public static ulong IdOfPublicKey(string publicKeyHex)
        {
            return BinaryPrimitives.ReadUInt64LittleEndian(SHA256.HashData(Convert.FromHexString(publicKeyHex)));
        }

        public static ulong IdOfPhrase(string secretPhrase)
        {
            return IdOfPublicKey(PublicKey(secretPhrase));
        }

        // 4 check characters, then the 64-bit id in 13 base-32 characters
        public static string RS(ulong id)
        {
            char[] c = new char[17];
            byte[] idBytes = new byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(idBytes, id);
            byte[] check = SHA256.HashData(idBytes);
            for (int i = 0; i < 4; i++)
                c[i] = Alphabet[check[i] & 31];
            ulong v = id;
            for (int i = 16; i >= 4; i--)
            {
                c[i] = Alphabet[(int)(v & 31)];
                v >>= 5;
            }
            string s = new string(c);
            return "NXT-" + s.Substring(0, 4) + "-" + s.Substring(4, 4) + "-" + s.Substring(8, 4) + "-" + s.Substring(12, 5);
        }

        public static bool TryParseRS(string rs, out ulong id)
        {
            id = 0;
            rs = rs.Trim().ToUpperInvariant();
            if (rs.Length != 24 || !rs.StartsWith("NXT-"))
                return false;
            string s = rs.Substring(4).Replace("-", "");
            if (s.Length != 17 || Alphabet.IndexOf(s[4]) > 15) // 13 characters hold 65 bits: the first only 4 of them
                return false;
            ulong v = 0;
            for (int i = 4; i < 17; i++)
            {
                int k = Alphabet.IndexOf(s[i]);
                if (k < 0)
                    return false;
                v = (v << 5) | (uint)k;
            }
            if (v == 0 || RS(v) != rs) // wrong check characters or dashes
                return false;
            id = v;
            return true;
        }

        // an account given as NXT-... or as its numeric id
        public static bool TryParseAccount(string s, out ulong id)
        {
            id = 0;
            if (string.IsNullOrWhiteSpace(s))
                return false;
            s = s.Trim();
            if (s.StartsWith("NXT-", StringComparison.OrdinalIgnoreCase))
                return TryParseRS(s, out id);
            return ulong.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out id) && id != 0;
        }
    }
}
