// Stand-in for the outside licensing library OCL_Licensing: LorrovikLicence (a licence for a customer and location,
// given by a key or read from a licence file) and OnstreamLicence (a subscription licence). The real library verifies
// keys; this stand-in cannot, so, like the licence server that cannot be reached here, it refuses every key.
using System;

namespace OCL_Licensing
{
    /// <summary>A licence. This stand-in cannot verify a key, so no licence can be made: every key is refused.</summary>
    public abstract class LorrovikLicence : IDisposable
    {
        protected LorrovikLicence(string customer, string location, string key)
        {
            throw Refused();
        }

        protected LorrovikLicence(string licenceFilePath)
        {
            throw Refused();
        }

        public string Customer { get; }

        public string Location { get; }

        public string Key { get; }

        public abstract int Version { get; }

        public abstract bool HasExpiry { get; }

        public abstract bool IsExpired { get; }

        public ulong GetBits(int start, int count)
        {
            throw Refused();
        }

        public bool GetBool(int bit)
        {
            throw Refused();
        }

        public void Dispose()
        {
        }

        private static ArgumentException Refused()
        {
            return new ArgumentException("The licence key cannot be verified.");
        }
    }

    /// <summary>A subscription licence, given by the licence server; refused like every other key here.</summary>
    public abstract class OnstreamLicence : LorrovikLicence
    {
        protected OnstreamLicence(string customer, string location, string key)
            : base(customer, location, key)
        {
        }
    }
}
