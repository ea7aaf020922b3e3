/*
 * Plain holder for transec settings, where each delay is a single byte from 0 to 255.
 */
namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorTransecSetData
    {
        public bool fixedCVIControl;
        public ushort fixedCVI;
        public byte pgResponseDelay_us;
        public byte idDataResponseDelay_us;
    };

}
