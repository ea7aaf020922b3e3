/*
 * Parses a device's description of one statistics struct into member entries. Each entry has a
 * name and a list of element types that GetStatsStructMemberValueMessage later uses to decode
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class structMember
    {
        public List<Type> type = null;
        public string name = "";
    }
    public class typedValue
    {
        public List<Type> type = null;
        public List<long> value = null;
    }
    public class GetStatsStructMembersMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }
        public byte structIdx;
        /// <summary>
        /// Wire type codes for member element types. A code missing from this table makes the
        /// parser throw KeyNotFoundException.
        /// </summary>
        public Dictionary<byte, Type> typeDict = new Dictionary<byte, System.Type>()
        {
            {0x1, typeof(sbyte)},
            {0x2, typeof(byte)},
            {0x3, typeof(short)},
            {0x4, typeof(ushort)},
            {0x5, typeof(int)},
            {0x6, typeof(uint)}
        };
        public List<structMember> statsStructMembers = new List<structMember>();

        public GetStatsStructMembersMessage()
        {
            MessageSubtype = Subtype.StatsGetStructMembers;
            Version = MessageVersion;
        }

        public GetStatsStructMembersMessage(Message message)
            : base(message) { }

        public override byte[] pelviVelPayload
        {
            set
            {
                structIdx = value[0];
                structMember sMTmp = new structMember();
                // After the struct index byte, each member is encoded as one type code followed by
                // name characters and a 0x00 terminator. A member with no terminator at the end of
                // the payload is never added. Results are appended to statsStructMembers, which is
                // never cleared.
                foreach (byte i in value.SubArray(1, value.Length-1))
                {
                    if (sMTmp.type == null)
                    {
                        sMTmp.type = new List<Type>();
                        if (typeDict.ContainsKey(i))
                            sMTmp.type.Add(this.typeDict[i]);
                        else
                            throw new KeyNotFoundException();
                    } 
                    else if (i == 0x00)
                    {
                        // An array name such as "rpm[3]" repeats the first type until the list
                        // holds 3 entries, one per element to decode. The brackets stay in the
                        // stored name.
                        if (sMTmp.name.EndsWith("]"))
                        {
                            int length = Convert.ToInt32(sMTmp.name.Substring(sMTmp.name.IndexOf('[')+1, sMTmp.name.IndexOf(']') - sMTmp.name.IndexOf('[')-1));
                            for(int j = 1; j < length; j++)
                                sMTmp.type.Add(sMTmp.type.First());
                        }
                        statsStructMembers.Add(sMTmp);
                        sMTmp = new structMember();
                    }
                    else
                    {
                        sMTmp.name += Convert.ToChar(i);
                    }
                }
            }
        }
    }
}
