/*
 * Holds crypto status as plain boolean flags with no methods. Every field is false on construction
 * and changes only when a caller assigns it.
 */
namespace Gdl90.KIVEmulator
{ 
    // Data for status
	public class KIVEmulatorCryptoStatusData
		{
            public bool emulatorMode;
            public bool clockPowerLoss;
            public bool timeSource;
            public bool rtcFail;
            
            /// <summary>
            /// Each flag below is independent of the others. Nothing here keeps related pairs, such
            /// as the two m4 code window flags, consistent with each other.
            /// </summary>
            public bool zeroizeDetected;
            public bool tamperDetected;
            public bool batteryLow;
            public bool cryptoFail;
            public bool cryptoToHostFail;
            public bool hostToCryptoFail;
            public bool powerRegFail;
            public bool m4CodeWindowActive;
            public bool m4CodeWindowEnabled;
            public bool maintRequired;
            public bool lastIBITPassed;
            public bool unavailable;
            public bool emulatorHoldOff;
            public bool zeroize;
            public bool alarm;
            public bool ibit;
            public bool fill;
            public bool keyProcessing;
            public bool fullCapability;
            public bool cryptoIsTransecMaster;
            public bool m5OperationsAvailable;
            public bool m4OperationsAvailable;
            public bool type1Initialized;
        };

}
