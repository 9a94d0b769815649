/*
 * Frames and unframes text messages exchanged with the Unity side. A message is the command, a
 * space, the data's character count, a space, the data and a closing space, so the data may itself
 * contain spaces. ParseMessage reads one message from a buffer and reports where the next one
 * begins. When the buffer holds only part of a message, it returns null and leaves the index in
 * place, which lets UnityMessageParser wait for more input.
 */
namespace EvriNia.AR.Shared
{
    public class UnityMessage
    {
        public UnityMessage(string command, string data)
        {
            Command = command;
            Data = data;
        }

        public string BuildMessage()
        {
            return BuildMessage(Command, Data);
        }

        public static string BuildMessage(string command)
        {
            return BuildMessage(command, null);
        }
        
        public static string BuildMessage(string command, string data)
        {
            if(data == null)
                data = string.Empty;

            // Example: command set_slope with data abc gives "set_slope 3 abc ". Null data becomes
            // empty, so quit gives "quit 0  ".
            return command + Delimiter + data.Length + Delimiter + data + Delimiter;
        }

        public static UnityMessage ParseMessage(string message, int startIndex, out int nextStartIndex)
        {
            int commandEndIndex;
            string command = NextMessagePart(message, startIndex, out commandEndIndex);
            // No delimiter follows the command yet, so the message is incomplete and nothing is
            // consumed.
            if (command == null)
            {
                nextStartIndex = startIndex;
                return null;
            }

            int dataLengthStartIndex = commandEndIndex + 1;

            int dataLengthEndIndex;
            string dataLengthString = NextMessagePart(message, commandEndIndex + 1, out dataLengthEndIndex);
            if (dataLengthString == null)
            {
                nextStartIndex = startIndex;
                return null;
            }

            int dataLength;
            // A non-numeric length moves the index past the command, so the caller moves on
            // instead of retrying the same text.
            if(!int.TryParse(dataLengthString, out dataLength))
            {
                nextStartIndex = dataLengthStartIndex;
                return null;
            }

            // A zero length yields a message whose Data is null, and parsing resumes right after
            // the length's delimiter.
            if(dataLength == 0)
            {
                nextStartIndex = dataLengthEndIndex + 1;
                return new UnityMessage(command, null); 
            }

            // Traced on "set_slope 3 abc " from 0: the command ends at 9 and the length "3" ends
            // at 11. Since 11 + 3 + 1 = 15 fits in 16 characters, the data is the 3 characters
            // from 12. The next parse starts at 15, on the closing space, which the next read
            // skips.
            if (dataLengthEndIndex + dataLength + 1 > message.Length) //not all data available in buffer
            {
                nextStartIndex = startIndex; //=> not ready => try later
                return null;
            }

            string data = message.Substring(dataLengthEndIndex + 1, dataLength);
            nextStartIndex = dataLengthEndIndex + dataLength + 1;

            return new UnityMessage(command, data);
        }
        
        /// <summary>
        /// Returns the text from the first non-delimiter at or after startIndex up to the next
        /// delimiter, or null if no delimiter follows.
        /// </summary>
        private static string NextMessagePart(string message, int startIndex, out int endIndex)
        {
            startIndex = IndexOfNextMessagePart(message, startIndex, out endIndex);
            if (startIndex != -1)
                return message.Substring(startIndex, endIndex - startIndex); ;

            return null;
        }

        private static int IndexOfNextMessagePart(string message, int startIndex, out int endIndex)
        {
            // Skip delimiters.  Note the for loop will also stop if startIndex 
            // is past the length of the message or we throw an exception
            for (; startIndex < message.Length && message[startIndex] == Delimiter; startIndex++) 
            { }

            // A part counts only when a delimiter ends it, so an unterminated trailing word is
            // treated as not yet complete.
            endIndex = message.IndexOf(Delimiter, startIndex);
            if (endIndex != -1)
                return startIndex;

            return -1;
        }
                
        public string Command { get; private set; }

        public string Data { get; private set; }

        /// <summary>
        /// Command names used as the first part of each message.
        /// </summary>
        public const string SetEnvironmentCommand = "set_environment";
        public const string ConnectedCommand = "connected";
        public const string UnityPausedCommand = "unity_paused";
        public const string UnityResumedCommand = "unity_resumed";
        public const string QuitCommand = "quit";
        public const string SetRouteCommand = "set_route";
        public const string RouteSplitsCommand = "route_splits";
        public const string SetSlopeCommand = "set_slope";
        public const string SetPowerCommand = "set_power";
        public const string SetGearCommand = "set_gear";
        public const string RemoteControlCommand = "remote_control";
        public const string AddRiderCommand = "add_rider";
        public const string RemoveRiderCommand = "remove_rider";
        public const string UpdateRiderCommand = "update_rider";
        public const string AddVirtualRiderCommand = "add_virtual_rider";

        public const char Delimiter = ' ';

    }
}
