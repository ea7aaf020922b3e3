/*
 * Plain holder for ten 32-bit unsigned version fields, one of them named spare. The class has no
 * methods, so every field starts at zero.
 */
namespace Gdl90.KIVEmulator
{
	public class KIVEmulatorVersionInfo
		{
            public uint coreModuleVersion;
            public uint configurationFileVersion;
            public uint iffModuleCodeVersion;
            public uint iffUnclassifiedLoadableCodeVersion;
            public uint iffClassifiedLoadableCodeVersion;
            public uint cryptoFPGAFirmwareVersion;
            public uint interfaceFPGAFirmwareVersion;
            public uint spare;
            public uint cryptoCCAVersion;
            public uint powerCCAVersion;
        };

}
