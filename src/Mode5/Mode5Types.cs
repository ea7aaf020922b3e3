/*
 * Holds boolean flags in two structs, one recording which modes are enabled and one recording
 * caution conditions.
 */
using Units;

namespace Gdl90.Mode5
{
    public struct MODE5_ENABLE_STATES
    {
        public bool mode1Enabled;
        public bool mode2Enabled;
        public bool mode3AEnabled;
        public bool modeCEnabled;
        public bool modeSEnabled;
        public bool modeESEnabled;
        public bool mode5L1Enabled;
        public bool mode5L2Enabled;
    }

    /// <summary>
    /// Each field is an independent flag, so several cautions can be true at once.
    /// </summary>
    public struct MODE5_CAUTION_STATUS
    {
        public bool cryptoNotInstalled;
        public bool cryptoFail;
        public bool lackOfMode5Key;
        public bool mode5Disabled;
        public bool mode5ReplyFailure;
        public bool todStale;
    }
}
