/*
 * Wraps a GDL90 message with the Lorvoro id and splits its payload into a one-byte subtype
 * followed by the subtype-specific bytes in lorvoroPayload. The Payload setter does the split and
 * the getter rebuilds the same layout by putting MessageSubtype back in front. The list
 * constructor feeds its bytes through that setter, so subtype and body are set in one step.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.LorvoRo
{
    public class Message : Gdl90.Message {
        public enum SubType : byte
        {
            STATS_MESSAGE = 0x01,
            REQUEST_CONFIG = 0x02,
            CONFIG_REPORT = 0x03,
            REQUEST_HOPTABLE = 0x04,
            HOPTABLE_REPORT = 0x05,
            TESTMODE_REQUEST = 0x06,
            TESTMODE_REPORT = 0x07,
            MASKED_HOPTABLE_REQUEST = 0x08,
            MASKED_HOPTABLE_CFG_DATA = 0x09,
            TXRXMASK_REQUEST = 0x0A,
            TXRXMASK_CFG_DATA = 0x0B,
            ROUTE_ENVELOPE = 0x0C,
            USER_DATA = 0x0D,
            LINK_STATS = 0x0E,
            ADVANCED_CONFIG_REQUEST = 0x0F,
            ADVANCED_CONFIG_DATA = 0x10,
            TEST_CONFIG_REQUEST = 0x11,
            TEST_CONFIG_DATA = 0x12,
            ADVANCED_STATUS = 0x13,
            HOPTABLE_REQUEST_V2 = 0x14,
            HOPTABLE_REPORT_V2 = 0x15
        }
    /// <summary>
    /// Members count up from 0, so LORVORO_NODE_COUNT is 5, the number of members before it.
    /// </summary>
    public enum LorvoRoNodeType : byte
        {
            LORVORO_NODE_GROUND = 0,
            LORVORO_NODE_AIRBORNE,
            LORVORO_NODE_SVC_LYR,
            LORVORO_NODE_REMOTE,
            LORVORO_NODE_LOCAL,
            LORVORO_NODE_COUNT
        }

        /// <summary>
        /// No explicit values, so Static, Primary and Secondary are 0, 1 and 2.
        /// </summary>
        public enum HopTableType : byte
        {
            Static,
            Primary,
            Secondary
        }

        public Message() {
            base.MessageId = Gdl90.Message.Id.Lorvoro;
        }

        /// <summary>
        /// The list must hold at least the subtype byte, because the Payload setter reads index 0.
        /// </summary>
        public Message(List<byte> list) {
            MessageId = Gdl90.Message.Id.Lorvoro;
            this.Payload = list.ToArray();
        }

        public Message(Gdl90.Message message)
            : base(message.ToArray()) {}

        public SubType MessageSubtype { get; set; }

        public override byte[] Payload {
            get {
                // lorvoroPayload must be set first, because List.AddRange rejects null.
                var list = new List<byte> { ((byte)MessageSubtype) };
                list.AddRange(lorvoroPayload);
                return list.ToArray();
            }
            // For example, {0x0D, 0xAA, 0xBB} gives MessageSubtype USER_DATA and lorvoroPayload
            // {0xAA, 0xBB}; an empty array fails at value[0].
            set {
                this.MessageSubtype = (SubType)value[0];
                this.lorvoroPayload = value.SubArray(1, value.Length - 1);
            }
        }

        /// <summary>
        /// Virtual so that subtype classes can override how the body bytes are built or read.
        /// </summary>
        public virtual byte[] lorvoroPayload { get; set; }
    }
}
