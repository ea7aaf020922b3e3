/*
 * Takes the raw value bytes of one statistics struct from a received payload and decodes them into
 * caller-supplied typed entries. The payload setter must run first, because getValues works only
 * on the bytes the setter stored.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.pelviVel
{
    public class GetStatsStructMemberValueMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }
        public byte structIdx;
        public byte memberIdx;
        private byte[] values;

        public GetStatsStructMemberValueMessage()
        {
            MessageSubtype = Subtype.StatsGetStructMemberValues;
            Version = MessageVersion;
        }

        public GetStatsStructMemberValueMessage(Message message)
            : base(message) { }

        /// <summary>
        /// Fills each entry's value list by consuming bytes in the dictionary's key order. That
        /// order must match the order of the bytes in the payload. Multi-byte values are assembled
        /// little-endian by hand. Example: ushort bytes 0x34, 0x12 give 0x1234. Changing an entry's
        /// value list does not modify the dictionary itself, so the Keys enumeration stays valid.
        /// Any type other than the six integer types throws NotSupportedException.
        /// </summary>
        public void getValues(ref Dictionary<string, typedValue> stats)
        {
            int j = 0;
            foreach (string i in stats.Keys)
            {
                stats[i].value = new List<long>();
                foreach (var type in stats[i].type)
                {
                    if (type == typeof(byte))
                    {
                        stats[i].value.Add(values[j]);
                        j++;
                    }
                    else if (type == typeof(sbyte))
                    {
                        stats[i].value.Add((sbyte)values[j]);
                        j++;
                    }
                    else if (type == typeof(ushort))
                    {
                        stats[i].value.Add((ushort)(values[j] | (values[j + 1] << 8)));
                        j += 2;
                    }
                    else if (type == typeof(short))
                    {
                        stats[i].value.Add((short)(values[j] | (values[j + 1] << 8)));
                        j += 2;
                    }
                    else if (type == typeof(uint))
                    {
                        // The int expression is cast to uint before widening to long, so
                        // 0xFF,0xFF,0xFF,0xFF becomes 4294967295 rather than -1.
                        stats[i].value.Add((uint)(values[j] | (values[j + 1] << 8) | (values[j + 2] << 16) | (values[j + 3] << 24)));
                        j += 4;
                    }
                    else if (type == typeof(int))
                    {
                        // There is no cast here, so the same four 0xFF bytes give -1.
                        stats[i].value.Add(values[j] | (values[j + 1] << 8) | (values[j + 2] << 16) | (values[j + 3] << 24));
                        j += 4;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
        }

        public override byte[] pelviVelPayload
        {
            set
            {
                // Byte 0 is the struct index, and everything after it is the packed member data.
                structIdx = value[0];
                values = value.SubArray(1, value.Length-1);
            }
        }
    }
}
