/*
 * Plain flags that KIVEmulatorSetConfigMessage packs, one bit each, into its single payload byte.
 */
namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorConfigData
    {
        public bool kivEmulatorUnavailable;
        public bool kivEmulatorDisable;

        public bool kivEmulatorSimulatePPS;

        public bool kivEmulatorC2XMessageMonitorEnable;
        public bool kivEmulatorX2CMessageMonitorEnable;

    };

}
