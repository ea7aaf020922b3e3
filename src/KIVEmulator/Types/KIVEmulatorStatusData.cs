/*
 * Counters filled by KIVEmulatorStatusMessage: the two CHSI counts are 16-bit, and the three
 * crypto request counts are 8-bit.
 */
namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorStatusData
    {
        public ushort chsiMessagesReceived;
        public ushort chsiMessagesTransmitted;
        public byte cryptoInterrogationDecryptRequests;
        public byte cryptoReplyEncryptRequests;
        public byte cryptoSetTimeOfDayRequests;
    };

}
