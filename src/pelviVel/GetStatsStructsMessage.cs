/*
 * Splits a payload into struct names, where each name is ended by a 0x00 byte.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.pelviVel
{
    public class GetStatsStructsMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        public List<string> statsStructs = new List<string>();

        public GetStatsStructsMessage()
        {
            MessageSubtype = Subtype.StatsGetStructs;
            Version = MessageVersion;
        }

        public GetStatsStructsMessage(Message message)
            : base(message) { }

        public override byte[] pelviVelPayload
        {
            set
            {
                string tmp = "";
                // Each byte is converted to a char one to one. Two adjacent zeros add an empty
                // name, and trailing bytes with no zero after them are dropped. Names are added to
                // statsStructs, which is never cleared.
                foreach (byte i in value)
                {
                    if (i == 0x00)
                    {
                        statsStructs.Add(tmp);
                        tmp = "";
                    }
                    else
                    {
                        tmp += Convert.ToChar(i);
                    }
                }
            }
        }
    }
}
