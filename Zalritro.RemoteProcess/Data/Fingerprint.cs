/*
 * Holds a decoded fingerprint: machine, client and token identifiers, four named groups of
 * key/value pairs, and the BinaryFingerprint it was built from. The constructor gives every group
 * an empty FingerprintValues, so callers can add entries without null checks, and Raw can be set
 * only there.
 */
using Newtonsoft.Json;

namespace Zalritro.RemoteProcess.Data
{
    public class Fingerprint : FingerprintBase
    {
        public Fingerprint(BinaryFingerprint raw)
        {
            MachineFingerprint = new FingerprintValues();
            SessionFingerprint = new FingerprintValues();
            StoneFingerprint = new FingerprintValues();
            InstanceFingerprint = new FingerprintValues();

            Raw = raw;
        }

        #region PROPERTIES

        public string MachineId
        {
            get;
            set;
        }

        public string ClientId
        {
            get;
            set;
        }

        public string Token
        {
            get;
            set;
        }

        public FingerprintValues MachineFingerprint
        {
            get;
            set;
        }

        public FingerprintValues SessionFingerprint
        {
            get;
            set;
        }

        public FingerprintValues StoneFingerprint
        {
            get;
            set;
        }

        public FingerprintValues InstanceFingerprint
        {
            get;
            set;
        }

        /// <summary>
        /// Set once by the constructor; it is null if null was passed in.
        /// </summary>
        public BinaryFingerprint Raw
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Each group prints through FingerprintValues.ToString as {key=value,...}; unset
        /// identifiers format as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Fingerprint:MachineId={0},ClientId={1},Token={2},MachineFingerprint={3},SessionFingerprint={4},StoneFingerprint={5},InstanceFingerprint={6}",
                MachineId,
                ClientId,
                Token,
                MachineFingerprint,
                SessionFingerprint,
                StoneFingerprint,
                InstanceFingerprint
                );
        }
    }
}
