using System.Text;
using System.Collections.Generic;

namespace Stomp.Client
{
    /// <summary>
    /// Encapsulates a STOMP packet contents and allows for
    /// serialization and deserialization.
    /// </summary>
    public struct StompFrame
    {
        /// <summary>
        /// Gets serialized as the first line in a STOMP packet.
        /// Examples: CONNECT, DISCONNECT, SUBSCRIBE, SEND, MESSAGE
        /// </summary>
        public string Command;

        /// <summary>
        /// Gets serialized as the header lines in a STOMP packet.
        /// Should never contain null or empty string values.
        /// </summary>
        public Dictionary<string, string> Headers;

        /// <summary>
        /// Gets serialized as the body containing STOMP packet payload.
        /// </summary>
        public string Body;

        /// <summary>
        /// StompFrame constructor. Parses a packet into the struct components.
        /// </summary>
        /// <param name="msg">Stomp packet string.</param>
        public StompFrame(string msg)
        {
            // Null or empty input gives an empty command, empty headers and empty body rather than
            // nulls.
            if (string.IsNullOrEmpty(msg) == false)
            {
                Command = GetCommand(msg);
                Headers = GetHeaders(msg);
                Body = GetBody(msg);
            }
            else
            {
                Command = string.Empty;
                Headers = new Dictionary<string, string>();
                Body = string.Empty;
            }
        }

        /// <summary>
        /// StompFrame constructor. Initializes struct from provided components.
        /// </summary>
        /// <param name="command">STOMP command.</param>
        /// <param name="headers">STOMP headers.</param>
        /// <param name="body">STOMP body.</param>
        public StompFrame(string command, Dictionary<string, string> headers, string body)
        {
            // The dictionary is stored by reference, so later changes by the caller show up in
            // this frame.
            Command = command;
            Headers = headers;
            Body = body;
        }

        /// <summary>
        /// Gets UTF8 encoded byte array of the STOMP packet.
        /// </summary>
        public byte[] ToUtf8Bytes()
        {
            string lineBreak = "\r\n";
            string strFrame = Command;
            strFrame += lineBreak;

            // Headers must be non-null here; a frame built with the three-argument constructor and
            // a null dictionary throws on serialization.
            foreach (KeyValuePair<string,string> pair in Headers)
            {
                strFrame += pair.Key;
                strFrame += ": ";
                strFrame += pair.Value;
                strFrame += lineBreak;
            }

            // The empty line separates headers from body, matching what GetBody searches for. No
            // terminator is appended after the body.
            strFrame += lineBreak;
            strFrame += Body;
            
            return Encoding.UTF8.GetBytes(strFrame);
        }

        /// <summary>
        /// Gets the STOMP packet formatted as a string.
        /// </summary>
        /// <returns>STOMP packet as a single string.</returns>
        public new string ToString()
        {
            string lineBreak = "\r\n";
            string strFrame = Command;
            strFrame += lineBreak;

            foreach (KeyValuePair<string, string> pair in Headers)
            {
                strFrame += pair.Key;
                strFrame += ": ";
                strFrame += pair.Value;
                strFrame += lineBreak;
            }

            strFrame += lineBreak;
            strFrame += Body;

            return strFrame;
        }

        /// <summary>
        /// Gets the STOMP command from the provided packet.
        /// </summary>
        /// <param name="msg">STOMP packet as a string.</param>
        /// <returns>STOMP command.</returns>
        static string GetCommand(string msg)
        {
            // Without a line break the whole message is treated as the command.
            int indexOfLineBreak = msg.IndexOf("\r\n");
            if (indexOfLineBreak < 0)
            {
                return msg;
            }
            return msg.Substring(0, indexOfLineBreak);
        }

        /// <summary>
        /// Gets the STOMP headers from the provided packet.
        /// </summary>
        /// <param name="msg">STOMP packet as a string.</param>
        /// <returns>STOMP headers.</returns>
        static Dictionary<string, string> GetHeaders(string msg)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            //Indices
            int indexOfHeadersStart = msg.IndexOf("\r\n") + 2; //+2 to skip the command lineBreak.
            // When the headers are missing and the frame starts "CMD\r\n\r\n", the end index
            // equals the start index, so no headers are parsed.
            int indexOfHeadersEnd = msg.IndexOf("\r\n\r\n");
            
            if (indexOfHeadersEnd > indexOfHeadersStart)
            {
                // Spaces are stripped everywhere in the header block, so both "key: value" and any
                // spaces inside a value are removed; "dest: /a b" parses as "dest" -> "/ab".
                string[] allHeaders = msg.Substring(indexOfHeadersStart, indexOfHeadersEnd - indexOfHeadersStart).
                                        Replace("\r\n", ";").
                                        Replace(" ", "").
                                        Split(';');

                foreach (string strHeader in allHeaders)
                {
                    // Only the first ':' ends the key, so a value such as "ID:host-1:2" keeps its
                    // own colons.
                    string[] header = strHeader.Split(new[] { ':' }, 2);
                    // The first occurrence of a repeated header wins; later duplicates are ignored
                    // rather than throwing from Add.
                    if (header.Length < 2 || headers.ContainsKey(header[0]))
                    {
                        continue;
                    }
                    headers.Add(header[0], header[1]);
                }
            }
            return headers;
        }

        /// <summary>
        /// Gets the STOMP body from the provided packet.
        /// </summary>
        /// <param name="msg">STOMP packet as a string.</param>
        /// <returns>STOMP body.</returns>
        static string GetBody(string msg)
        {
            int indexOfSeparator = msg.IndexOf("\r\n\r\n");
            if (indexOfSeparator < 0)
            {
                return string.Empty;
            }
            int indexOfBodyStart = indexOfSeparator + 4; //+4 to skip the lineBreak between headers and body.
            // The body stops at the first 0x4 character after the separator; if there is none, the
            // rest of the message is the body.
            int indexOfBodyEnd = msg.IndexOf((char)0x4, indexOfBodyStart); //EOT
            if (indexOfBodyEnd < 0)
            {
                indexOfBodyEnd = msg.Length;
            }

            return msg.Substring(indexOfBodyStart, indexOfBodyEnd - indexOfBodyStart);
        }
    }
}
