/*
 * Buffers text that arrives in pieces and pulls complete messages out of it with
 * UnityMessage.ParseMessage, remembering the position after the last message read. An incomplete
 * tail stays in the buffer until AddInput appends more.
 */
using System.Collections.Generic;


namespace EvriNia.AR.Shared
{
    public class UnityMessageParser
    {
        public UnityMessageParser(string input = "")
        {
            SetInput(input);
        }

        public void SetInput(string input)
        {
            this.input = input ?? "";
            this.nextStartIndex = 0;
        }

        public void AddInput(string input)
        {
            // Example: after "quit 0  " is read from "quit 0  set_sl", the index is 7. Adding "ope
            // 1 x " keeps " set_slope 1 x ", and the next parse yields that message.
            this.input = this.input.Substring(this.nextStartIndex) + (input ?? ""); //remove already read data
            this.nextStartIndex = 0;
        }
                
        public IEnumerable<UnityMessage> ParseAll()
        {
            UnityMessage message = ParseNext();
            while (message != null)
            {
                yield return message;
                message = ParseNext();
            }
        }

        public UnityMessage ParseNext()
        {
            int minNextStartIndex = -1;
            // The loop continues only while ParseMessage moves the index forward, so an incomplete
            // message ends it with null instead of looping.
            while (nextStartIndex > minNextStartIndex && nextStartIndex < input.Length)
            {
                minNextStartIndex = nextStartIndex;
                UnityMessage message = UnityMessage.ParseMessage(input, nextStartIndex, out nextStartIndex);
                if (message != null)
                    return message;
            }

            return null;
        }

        private int nextStartIndex;
        private string input = "";
    }
}
