/*
 * Counts received messages per message ID, and for pelviVel messages also per pelviVel subtype, in
 * two dictionaries chosen by the enum type of the key.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Gdl90
{
    public class Stats
    {
        private Dictionary<Message.Id, int> GeneralMessages = new Dictionary<Message.Id, int>();
        private Dictionary<pelviVel.Message.Subtype, int> pelviVelMessages = new Dictionary<pelviVel.Message.Subtype, int>();
        public int Total { get { return GeneralMessages.Values.Sum(); } }

        private IDictionary GetDictionary(Enum key)
        {
            if (key is Message.Id)
                return GeneralMessages;
            else if (key is pelviVel.Message.Subtype)
                return pelviVelMessages;
            else
                throw new ArgumentException("Key is not a valid message ID or subtype.");
        }

        public int this[Enum key]
        {
            // The non-generic dictionary indexer yields null for a missing key, so an unseen ID or
            // subtype reads as 0. Any other enum type throws ArgumentException.
            get { return ((int?)GetDictionary(key)[key]).GetValueOrDefault(); }
            set { GetDictionary(key)[key] = value; }
        }

        internal void Increment(Message message)
        {
            Enum key = message.MessageId;
            // A pelviVel message is counted twice, once under its ID and once under its subtype.
            // Total sums only the ID counts, so this does not inflate it.
            this[key]++;

            if (message.MessageId == Message.Id.pelviVel)
            {
                var pelviVelMessage = new pelviVel.Message(message);
                key = pelviVelMessage.MessageSubtype;
                this[key]++;
            }
        }

        public void Reset()
        {
            GeneralMessages.Clear();
            pelviVelMessages.Clear();
        }
    }
}
