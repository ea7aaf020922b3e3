/*
 * Wraps another Gdl90.Message inside a LorvoRo route-envelope message that records a source and
 * destination node. The constructors build envelopedMessage with the wrapped message's id in byte
 * 0 and its payload from byte 1 on. SetSourceAndDestination packs both node types into the single
 * srcAndDest byte. The lorvoroPayload getter writes version, srcAndDest, the array length and the
 * wrapped bytes, and its setter reads that same layout back. After parsing, getEnvelopedType,
 * getEnvelopedSubType and getSourceNode read the result.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.LorvoRo
{
    public class EnvelopeMessage : Message
    {
        /// <summary>
        /// Set to 1 by every constructor except the List&lt;byte&gt; one, and written as the first
        /// byte of lorvoroPayload.
        /// </summary>
        public byte messageFormatVersion { get; set; }

        /// <summary>
        /// Holds the wrapped length as a byte. The lorvoroPayload getter writes
        /// envelopedMessage.Length, not this property, and the innerMessagePayload setter leaves it
        /// unchanged.
        /// </summary>
        public byte length { get; set; }

        /// <summary>
        /// Source node type sits in the high nibble and destination in the low nibble. Only the low
        /// 4 bits of each node type survive the packing.
        /// </summary>
        private byte srcAndDest;

        /// <summary>
        /// Byte 0 is the wrapped message id and the wrapped payload starts at byte 1.
        /// getEnvelopedType, getEnvelopedSubType and innerMessagePayload all depend on this layout.
        /// </summary>
        public byte[] envelopedMessage;

        /// <summary>
        /// Leaves envelopedMessage null, so the lorvoroPayload getter and innerMessagePayload's
        /// getter throw until it is filled. Assigning innerMessagePayload fills it, because
        /// Array.Resize allocates a new array from null and leaves byte 0 as zero.
        /// </summary>
        public EnvelopeMessage()
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
        }

        public EnvelopeMessage(Gdl90.Message msg, LorvoRoNodeType source, LorvoRoNodeType destination)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(source, destination);
            // The length cast to byte wraps for payloads of 255 bytes or more. For example, a
            // 300-byte payload gives 301, stored as 45.
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[(msg.Payload.Length + 1)];
            // Takes the first Payload.Length + 1 bytes of msg.ToArray(). Array.Copy throws
            // ArgumentException if ToArray returns fewer bytes than that.
            Array.Copy(msg.ToArray(), envelopedMessage, envelopedMessage.Length);
        }

        /// <summary>
        /// Resets messageFormatVersion to 1 after the base constructor, whatever value the base
        /// constructor produced.
        /// </summary>
        public EnvelopeMessage(Message message) : base(message) { messageFormatVersion = 1; }
        /// <summary>
        /// Reads envelopedMessage right after the base constructor, so that field must already be
        /// filled by then. If it is null, a NullReferenceException is thrown.
        /// </summary>
        public EnvelopeMessage(Gdl90.Message msg) : base(msg) { length = (byte)envelopedMessage.Length; }
        /// <summary>
        /// Delegates to the three-argument constructor with service-layer source and remote
        /// destination. The body then sets the same subtype and version again.
        /// </summary>
        public EnvelopeMessage(Gdl90.Message msg, bool envelope)
            : this(msg, LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
        }

        public byte[] innerMessagePayload
        {
            get
            {
                // Needs at least one byte in envelopedMessage: an empty array gives a size of -1,
                // and new byte[-1] throws OverflowException. For a 4-byte array the result is
                // bytes 1 to 3.
                byte[] innerPayload = new byte[envelopedMessage.Length - 1];
                Array.Copy(envelopedMessage, 1, innerPayload, 0, innerPayload.Length);
                return innerPayload;
            }
            set
            {
                Array.Resize(ref envelopedMessage, value.Length + 1);     // Keeps the enveloped message's id
                // Because byte 0 is kept, getEnvelopedType is unchanged, but the length property
                // still holds its earlier value.
                Array.Copy(value, 0, envelopedMessage, 1, value.Length);
            }
        }
        /// <summary>
        /// Sets only the message id, subtype and Payload from the list. messageFormatVersion,
        /// srcAndDest and envelopedMessage get no values in this constructor.
        /// </summary>
        public EnvelopeMessage(List<byte> list)
        {
            MessageId = Id.Lorvoro;
            MessageSubtype = Message.SubType.ROUTE_ENVELOPE;
            Payload = list.ToArray();
        }

        /// <summary>
        /// Each typed constructor from here on builds the same layout: MessageId cast to a byte in
        /// slot 0, then the whole Payload. The route is always service layer to remote, and the
        /// length byte wraps above 254 payload bytes.
        /// </summary>
        public EnvelopeMessage(RequestConfigMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(ConfigReportMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(RequestHopTableMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(HopTableReportMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(HopTableRequestV2Message msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(HopTableReportV2Message msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(TestModeRequestMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(TestModeReportMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(MaskedHopTableRequestMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(MaskedHopTableCfgDataMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(TxRxMaskRequestMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(TxRxMaskCfgDataMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(AdvancedConfigRequestMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(AdvancedConfigDataMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public EnvelopeMessage(TestConfigDataMessage msg)
        {
            MessageSubtype = SubType.ROUTE_ENVELOPE;
            messageFormatVersion = 1;
            SetSourceAndDestination(LorvoRoNodeType.LORVORO_NODE_SVC_LYR, LorvoRoNodeType.LORVORO_NODE_REMOTE);
            length = (byte)(msg.Payload.Length + 1);
            envelopedMessage = new byte[msg.Payload.Length + 1];
            envelopedMessage[0] = (byte)msg.MessageId;
            Array.Copy(msg.Payload, 0, this.envelopedMessage, 1, msg.Payload.Length);
        }

        public override byte[] lorvoroPayload
        {
            get
            {
                // With version 1, srcAndDest 37 and a 4-byte envelopedMessage, this yields 1, 37,
                // 4 and then the 4 wrapped bytes, 7 bytes in total. The third byte is the array
                // length cast to byte, so it wraps for arrays of 256 bytes or more.
                List<byte> list = new List<byte>()
                {messageFormatVersion, srcAndDest, (byte)this.envelopedMessage.Length};
                list.AddRange(this.envelopedMessage);
                return list.ToArray();
            }
            set
            {
                // Expects at least three bytes; shorter input throws IndexOutOfRangeException
                // while the header is read.
                int index = 0;
                int bufLen = value.Length;
                messageFormatVersion = value[index++];
                srcAndDest = value[index++];
                length = value[index++];
                // The length byte read above does not limit the copy. Everything after the three
                // header bytes goes into envelopedMessage, so a 10-byte value gives a 7-byte
                // array.
                envelopedMessage = new byte[(bufLen - index)];
                Array.Copy(value, index, this.envelopedMessage, 0, bufLen - index);
            }
        }


        public void SetSourceAndDestination(LorvoRoNodeType source, LorvoRoNodeType destination)
        {
            // A source value of 2 and a destination value of 5 give (2 << 4) | 5 = 37. Values
            // above 15 lose their high bits before shifting.
            this.srcAndDest = (byte)((((byte)source & 15) << 4) | ((byte)destination & 15));
            return;
        }

        public Gdl90.Message.Id getEnvelopedType()
        {
            // Casts byte 0 directly, so a value with no matching Id member is returned as an
            // unnamed enum value.
            return (Gdl90.Message.Id)this.envelopedMessage[0];
        }

        public SubType getEnvelopedSubType()
        {
            // Reads the first byte of the wrapped payload as a SubType. This needs at least two
            // bytes in envelopedMessage.
            return (SubType)this.envelopedMessage[1];
        }

        public LorvoRoNodeType getSourceNode()
        {
            // Masks with 240 and shifts right by 4, so srcAndDest 37 yields source node 2. Only
            // the source node has a getter here; the destination nibble has none.
            return (LorvoRoNodeType)((this.srcAndDest & 240) >> 4);
        }

    }

}
