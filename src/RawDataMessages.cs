/*
 * Wraps raw UAT and 1090ES data messages as a 24-bit time-of-reception value followed by the
 * unaltered data bytes. Both classes share this layout. Their ID-checking constructors accept only
 * the matching raw message IDs and throw ArgumentException otherwise.
 */
namespace Gdl90
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class RawUatMessage : Message
    {
        public UInt32 Tor { get; set; }

        public byte[] UatData { get; set; }

        public RawUatMessage(Id messageId, UInt32 tor, byte[] data)
        {
            if (messageId != Id.UatRawBasic && messageId != Id.UatRawLong && messageId != Id.UplinkRaw)
                throw new ArgumentException("Provided message ID is not a raw UAT ID.");

            MessageId = messageId;
            Tor = tor;
            UatData = data;
        }

        public RawUatMessage(Id messageId) : this(messageId, 0, null)
        { }

        public RawUatMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                var payload = new List<byte>();
                // BitConverter uses host byte order, so on a little-endian host the first three
                // bytes are Tor's low 24 bits, least significant first, and any higher byte is
                // dropped: Tor 0x010203 writes 03 02 01. UatData must be set, because AddRange
                // rejects null.
                payload.AddRange(BitConverter.GetBytes(Tor).SubArray(0, 3));
                payload.AddRange(UatData);
                return payload.ToArray();
            }
            set
            {
                // ToUInt32 reads four bytes, so the payload needs at least four; the mask then
                // removes the first data byte from Tor.
                Tor = BitConverter.ToUInt32(value, 0) & 0x00FFFFFF;     // Least significant byte first
                UatData = value.SubArray(3, value.Length - 3);
            }
        }
    }

    public class Es1090Message : Message
    {
        public UInt32 Tor { get; set; }

        public byte[] Es1090Data { get; set; }

        public Es1090Message(Id messageId, UInt32 tor, byte[] data)
        {
            if (messageId != Id.Es1090Basic && messageId != Id.Es1090Long)
                throw new ArgumentException("Provided message ID is not a 1090ES ID.");

            MessageId = messageId;
            Tor = tor;
            Es1090Data = data;
        }

        public Es1090Message(Id messageId) : this(messageId, 0, null)
        { }

        public Es1090Message(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                var payload = new List<byte>();
                // Uses the same three-byte time encoding as the UAT class; Es1090Data must not be
                // null here.
                payload.AddRange(BitConverter.GetBytes(Tor).SubArray(0, 3));
                payload.AddRange(Es1090Data);
                return payload.ToArray();
            }
            set
            {
                Tor = BitConverter.ToUInt32(value, 0) & 0x00FFFFFF;     // Least significant byte first
                Es1090Data = value.SubArray(3, value.Length - 3);
            }
        }
    }
}
