// Stand-in for the outside licensing library OCL_Licensing: LorrovikLicence (a licence decoded from a key for a
// customer and location, or read from a licence file) and OnstreamLicence (a subscription licence; this stand-in has
// no licence server and offers no way to fetch, issue or renew a key).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OCL_Licensing
{
    /// <summary>
    /// A licence: a string of bits decoded from a key, which derived classes read with GetBits and GetBool.
    /// <para>Key format (this stand-in's own): base-32 characters (0-9 and A-Z without I, L, O and U; case, spaces
    /// and '-' are ignored), each standing for 5 bits, most significant first, so character 0 holds bits 0-4.
    /// The last 4 characters are a check, not licence bits: the first 20 bits of the SHA-256 hash (UTF-8) of
    /// customer + "\n" + location + "\n" + the other characters, with customer and location trimmed and upper-cased
    /// and the characters upper-cased without separators. A key with any other character, too short or whose check
    /// does not match its customer and location is refused with ArgumentException.</para>
    /// <para>Licence file format (*.rrl): text lines "Customer = ...", "Location = ..." and "Key = ..."
    /// (names in any case); blank lines and lines starting with '#' or ';' are ignored.</para>
    /// </summary>
    public abstract class LorrovikLicence : IDisposable
    {
        private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
        private const int CheckChars = 4;

        private bool[] bits;

        protected LorrovikLicence(string customer, string location, string key)
        {
            Load(customer, location, key);
        }

        protected LorrovikLicence(string licenceFilePath)
        {
            string customer = null, location = null, key = null;
            foreach (string rawLine in File.ReadAllLines(licenceFilePath))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || line[0] == ';' || equals < 0)
                {
                    continue;
                }
                string value = line.Substring(equals + 1).Trim();
                switch (line.Substring(0, equals).Trim().ToLowerInvariant())
                {
                    case "customer": customer = value; break;
                    case "location": location = value; break;
                    case "key": key = value; break;
                }
            }
            if (customer == null || location == null || key == null)
            {
                throw new ArgumentException($"\"{licenceFilePath}\" is not a licence file: it needs Customer, Location and Key lines.");
            }
            Load(customer, location, key);
        }

        public string Customer { get; private set; }

        public string Location { get; private set; }

        /// <summary>The key as given.</summary>
        public string Key { get; private set; }

        public abstract int Version { get; }

        public abstract bool HasExpiry { get; }

        public abstract bool IsExpired { get; }

        /// <summary>Bits start to start + count - 1 of the key (count at most 64) as a number, bit start most significant.</summary>
        public ulong GetBits(int start, int count)
        {
            if (bits == null)
            {
                throw new ObjectDisposedException(nameof(LorrovikLicence));
            }
            if (start < 0 || count < 0 || count > 64 || start + count > bits.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(start),
                    $"Bits {start} to {start + count - 1} are not all in this {bits.Length}-bit licence key.");
            }
            ulong result = 0;
            for (int i = start; i < start + count; i++)
            {
                result = (result << 1) | (bits[i] ? 1UL : 0UL);
            }
            return result;
        }

        public bool GetBool(int bit)
        {
            return GetBits(bit, 1) == 1;
        }

        /// <summary>Forgets the decoded bits; the licence can't be read after this.</summary>
        public void Dispose()
        {
            bits = null;
        }

        private void Load(string customer, string location, string key)
        {
            if (string.IsNullOrWhiteSpace(customer) || string.IsNullOrWhiteSpace(location) || string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("A licence needs a customer, a location and a key.");
            }

            var characters = new StringBuilder();
            foreach (char c in key.ToUpperInvariant())
            {
                if (c == '-' || char.IsWhiteSpace(c))
                {
                    continue;
                }
                if (Alphabet.IndexOf(c) < 0)
                {
                    throw new ArgumentException($"The licence key has a '{c}', which is not a licence key character.");
                }
                characters.Append(c);
            }
            if (characters.Length <= CheckChars)
            {
                throw new ArgumentException("The licence key is too short.");
            }

            string payload = characters.ToString(0, characters.Length - CheckChars);
            string check = characters.ToString(payload.Length, CheckChars);
            if (check != Check(customer, location, payload))
            {
                throw new ArgumentException("The licence key is not valid for this customer and location.");
            }

            bits = new bool[payload.Length * 5];
            for (int i = 0; i < payload.Length; i++)
            {
                int value = Alphabet.IndexOf(payload[i]);
                for (int b = 0; b < 5; b++)
                {
                    bits[i * 5 + b] = (value & (16 >> b)) != 0;
                }
            }
            Customer = customer;
            Location = location;
            Key = key;
        }

        /// <summary>The check characters a key's payload must end with for this customer and location.</summary>
        private static string Check(string customer, string location, string payload)
        {
            string text = customer.Trim().ToUpperInvariant() + "\n" + location.Trim().ToUpperInvariant() + "\n" + payload;
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
            int first20Bits = (hash[0] << 12) | (hash[1] << 4) | (hash[2] >> 4);
            var check = new StringBuilder();
            for (int i = CheckChars - 1; i >= 0; i--)
            {
                check.Append(Alphabet[(first20Bits >> (i * 5)) & 31]);
            }
            return check.ToString();
        }
    }

    /// <summary>
    /// A subscription licence, decoded from its key like a <see cref="LorrovikLicence"/>. Subscription keys come
    /// from a licence server; there is none here, so only a key already held can be used.
    /// </summary>
    public abstract class OnstreamLicence : LorrovikLicence
    {
        protected OnstreamLicence(string customer, string location, string key)
            : base(customer, location, key)
        {
        }
    }
}
