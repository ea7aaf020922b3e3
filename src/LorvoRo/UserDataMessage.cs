/*
 * Carries an application byte block behind a six-byte header: format version, a length byte equal
 * to the data length plus four, and a 32-bit sequence number written most significant byte first.
 * The sequence is packed by hand rather than with BitConverter, so its byte order does not depend
 * on the host, and the setter reassembles it the same way.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.LorvoRo
{
    public class UserDataMessage : Message
    {
        public byte messageFormatVersion { get; set; }
        public byte msgLength { get; set; }
        public UInt32 sequence;
        public byte[] userData;

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> list = new List<byte>()
                {
                    messageFormatVersion,
                    (byte)(userData.Length + 4),
                    (byte)((sequence & 0xFF000000) >> 24),
                    (byte)((sequence & 0x00FF0000) >> 16),
                    (byte)((sequence & 0x0000FF00) >> 8),
                    (byte)(sequence & 0x000000FF)
                };
                list.AddRange(userData);
                return list.ToArray();
            }
            set
            {
                int index = 0;
                int length = value.Length;
                messageFormatVersion = value[index++];
                msgLength = value[index++];
                sequence = (UInt32)((value[index] << 24) | (value[index + 1] << 16) | (value[index + 2] << 8) | value[index + 3]);
                index += 4;
                // userData takes every byte after the six-byte header. msgLength is stored but
                // does not bound the copy.
                userData = new byte[length - index];
                Array.Copy(value, index, userData, 0, length - index);
            }
        }

        public UserDataMessage()
        {
            MessageSubtype = SubType.USER_DATA;
            messageFormatVersion = 1;
            return;
        }

        public UserDataMessage(Message message) : base(message) { }
        public UserDataMessage(Gdl90.Message msg) : base(msg) { msgLength = (byte)(userData.Length + 4); }

        public UserDataMessage(List<byte> list, UInt32 _seq)
        {
            MessageId = Id.Lorvoro;
            MessageSubtype = Message.SubType.USER_DATA;
            messageFormatVersion = 1;
            userData = new byte[list.Count];
            msgLength = (byte)(userData.Length + 4);
            // The sequence is advanced by the data length: 10 bytes with _seq 100 give sequence
            // 110 and msgLength 14.
            sequence = (UInt32)(_seq + userData.Length);
            userData = list.ToArray();
        }
    }
}
