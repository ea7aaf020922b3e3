/*
 * Base for KIV emulator messages, all under GDL 90 id Mode5_Test: the GDL 90 payload is a sub-id
 * byte, a version byte, then the sub-type's body. That body is kept in the virtual
 * kivEmulatorPayload, which subclasses override. Payload joins those parts when read and splits
 * them when assigned, and that split is how a wrapped received message gets decoded.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Gdl90.KIVEmulator
{
    public class Message : Gdl90.Message
    {
        internal const int kivEmulatorPayloadOverheadLength = 2;    // 1 FE 1 Version 

        public SubId MessageSubId { get; set; }
        public Byte Version { get; set; }

        public virtual byte[] kivEmulatorPayload { get; set; }

        public enum SubId : byte
        {
            kivEmulatorSetConfig = 0,
            kivEmulatorStatus = 1,
            kivEmulatorGetConfig = 2,
            kivEmulatorMode5Passthrough = 3,
            kivEmulatorRequest = 4,
            kivEmulatorX2CMonitor = 5,
            kivEmulatorTransecSetConfig = 6,
            kivEmulatorTransecGetConfig = 7,
            kivEmulatorTransecSetTOD = 8,
            kivEmulatorC2XMonitor = 9,
            kivEmulatorCryptoStatusControl = 0x0A,
            kivEmulatorCryptoStatus = 0x0B,
            kivEmulatorGetVersionInfo = 0x0C,
            kivEmulatorSetVersionInfo = 0x0D
        };

        public Message() : base()
        {
            MessageId = Id.Mode5_Test;
            Version = 1;
        }

        /// <summary>
        /// Serializing and reparsing runs the Gdl90.Message byte constructor, which assigns Payload
        /// and so reaches the subclass overrides; id and CRC come from the received bytes.
        /// </summary>
        public Message(Gdl90.Message message)
            : base(message.ToArray())
        {
        }

        public override byte[] Payload
        {
            get
            {
                var data = new List<byte> { (byte)MessageSubId, Version };
                data.AddRange(kivEmulatorPayload);
                return data.ToArray();
            }
            set
            {
                MessageSubId = (SubId)value[0];
                Version = value[1];
                // For payload 3, 1, 0xC0, 0xDE this gives sub-id 3, version 1 and body 0xC0, 0xDE;
                // fewer than two bytes throws on the index.
                kivEmulatorPayload = value.SubArray(kivEmulatorPayloadOverheadLength, value.Length - kivEmulatorPayloadOverheadLength);
            }

        }

    }
}
