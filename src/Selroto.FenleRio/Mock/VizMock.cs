/*
 * Serves a scripted Viz-style command protocol over TCP. Start binds a listener on a port the OS
 * chooses and accepts a single client; KeepReading then chains asynchronous reads into ParseBytes,
 * which cuts the byte stream into zero-terminated commands. ParseCommandAndSendResponse raises
 * ReceivedCommand and answers each command from the exact-match table responseStrings, else from
 * the first matching regex handler in inputPatterns, else with an acknowledgement. Each reply is
 * encoded with Encoding, zero-terminated and written in blocks. The Respond and HandleInputRegex
 * methods fill both tables, Reset empties them, and SanityCheck rejects overlaps between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Selroto.Threading.Tasks;
using Selroto.FenleRio.Client;

namespace Selroto.FenleRio.Mock
{
    public class VizMock
    {
        /// <summary>
        /// Raised with every non-empty command text, id included, before ShutUp is checked, so it
        /// fires even when the mock stays silent.
        /// </summary>
        public event Action<string> ReceivedCommand;

        /// <summary>
        /// Regex handlers keyed by their pattern, so registering a pattern again replaces its
        /// handler. Both dispatch methods stop at the first entry that matches in the dictionary's
        /// enumeration order.
        /// </summary>
        private readonly Dictionary<string, InputHandler> inputPatterns = new Dictionary<string, InputHandler>();
        /// <summary>
        /// Replies keyed by the exact command text after the numeric id. This table is consulted
        /// before any pattern.
        /// </summary>
        private readonly Dictionary<string, string> responseStrings = new Dictionary<string, string>();
        /// <summary>
        /// Byte limit compared against the running total in numberOfBytesReceived. int.MaxValue
        /// leaves it effectively unlimited.
        /// </summary>
        private int numberOfBytesBeforeDisconnect = int.MaxValue;
        /// <summary>
        /// Counts every byte scanned since construction and is never reset, not even by Reset.
        /// </summary>
        private int numberOfBytesReceived;
        private TaskStream taskStream;
        private TcpClient currentClient;
        /// <summary>
        /// The tail of the previous read that followed its last zero byte, carried into the next
        /// ParseBytes call.
        /// </summary>
        private byte[] unfinishedCommand = new byte[0];

        public VizMock()
        {
            Encoding = Encoding.UTF8;
            ShutUp = false;
            MaxSendBlockSize = 128*1024;
            Address = IPAddress.Any;
        }

        /// <summary>
        /// The address the listener binds (default: all addresses); set it before Start.
        /// </summary>
        public IPAddress Address { get; set; }

        /// <summary>
        /// Set inside the task returned by Start, so it reads 0 until that task has run.
        /// </summary>
        public int Port {get; private set;}

        /// <summary>
        /// If true, the mock will never respond nor invoke any action.
        /// </summary>
        public bool ShutUp { get; set; }

        /// <summary>
        /// The max number of bytes to send per send invocation. (default: 128KB!)
        /// </summary>
        public int MaxSendBlockSize { get; set; }

        /// <summary>
        /// The encoding used to translate the bytes recieved to strings.
        /// </summary>
        public Encoding Encoding { get; set; }

        private bool IsConnected
        {
            // Disconnect sets currentClient to null, which makes this false and stops ParseBytes
            // from dispatching further commands.
            get { return (currentClient != null && currentClient.Connected); }
        }

        /// <summary>
        /// Explicitly disconnect the client.
        /// </summary>
        public void Disconnect()
        {
            if (currentClient != null)
            {
                currentClient.Close();
                currentClient = null;
            }
        }

        /// <summary>
        /// Disconnects the client after receiving this many bytes.
        /// Can be used to simulate ungraceful disconnects.
        /// </summary>
        /// <param name="number">Number of bytes to receive from client before disconnecting.</param>
        public void DisconnectAfterReceivingBytes(int number)
        {
            // The running total is not reset, so the limit counts bytes already received. With 4
            // bytes in and number set to 10, the 6th further byte triggers Disconnect and is not
            // dispatched.
            numberOfBytesBeforeDisconnect = number;
        }

        public void RespondMultiple(string regexPattern, params string[] responses)
        {
            // Each string becomes its own zero-terminated reply, prefixed with the command's id.
            AddRegex(regexPattern, new MultipleResponses(responses), AllowedInput.Response);
        }

        /// <summary>
        /// Convenience overload for common usage
        /// </summary>
        /// <param name="exactMatch"></param>
        /// <param name="response"></param>
        public void RespondExact(string exactMatch, string response)
        {
            // Removing first lets a repeated registration replace the reply, where Add alone would
            // throw on the duplicate key.
            if (responseStrings.ContainsKey(exactMatch))
            {
                responseStrings.Remove(exactMatch);
            }
            responseStrings.Add(exactMatch, response);
        }

        /// <summary>
        /// Convenience overload for common usage
        /// </summary>
        /// <param name="regexPattern"></param>
        /// <param name="response"></param>
        public void RespondRegex(string regexPattern, string response)
        {
            // The string is sent prefixed with the received id, e.g. "7 " + response.
            AddRegex(regexPattern, response, AllowedInput.Response);
        }

        /// <summary>
        /// Convenience overload for common usage
        /// </summary>
        /// <param name="regexPattern"></param>
        /// <param name="response"></param>
        public void RespondRegex(string regexPattern, byte[] response)
        {
            // The bytes are written as given, with no id prefix and no zero terminator added.
            AddRegex(regexPattern, response, AllowedInput.Response);
        }

        /// <summary>
        /// Convenience overload for common usage
        /// </summary>
        /// <param name="regexPattern"></param>
        /// <param name="createResponse"></param>
        public void RespondRegex(string regexPattern, Func<string, string> createResponse)
        {
            // The function receives the whole command, id included, and its result is prefixed
            // with the id.
            AddRegex(regexPattern, createResponse, AllowedInput.Response);
        }

        /// <summary>
        /// Convenience overload for common usage
        /// </summary>
        /// <param name="regexPattern"></param>
        /// <param name="createResponse"></param>
        public void RespondRegex(string regexPattern, Func<string, VizResponse<string>> createResponse)
        {
            // The reply is built as resp.Id + " " + resp.PayLoad, and the received id is not used.
            AddRegex(regexPattern, createResponse, AllowedInput.Response);
        }

        /// <summary>
        /// The action is called with the mock, the id and the full command, and no reply is sent
        /// for it automatically. For Command input it only sees "-1 " commands.
        /// </summary>
        public void HandleInputRegex(AllowedInput inputType, string regexPattern, Action<VizMock, string, string> mockAction)
        {
            AddRegex(regexPattern, mockAction, inputType);
        }

        /// <summary>
        /// For Response input the returned string is sent prefixed with the id. For Command input
        /// the return value is discarded.
        /// </summary>
        public void HandleInputRegex(AllowedInput inputType, string regexPattern, InputAction mockAction)
        {
            AddRegex(regexPattern, mockAction, inputType);
        }

        public void Reset()
        {
            // Only the two rule tables are cleared. The connection, ShutUp and the byte counters
            // stay as they are.
            responseStrings.Clear();
            inputPatterns.Clear();
        }

        public void SanityCheck()
        {
            // Every regex pattern, whatever its AllowedInput, is tried against every exact key,
            // and any match throws.
            if ((from pattern in this.inputPatterns
                 from exact in this.responseStrings
                 let a = new { pattern, exact }
                 where System.Text.RegularExpressions.Regex.Match(a.exact.Key, a.pattern.Key).Success
                 select a.pattern).Any())
            {
                throw new Exception("Conflicting response(inputhandler matches.");
            }
        }

        /// <summary>
        /// Starts the asynchronous operation.
        /// Don't forget to wait for the returned task!
        /// </summary>
        /// <returns></returns>
        public Task Start()
        {
            // The returned task completes once the listener is bound and the accept is issued, not
            // when a client connects.
            return Task.Factory.StartNew(() =>
            {
                // Port 0 asks the OS for a free port, which is read back into Port below.
                TcpListener listener = new TcpListener(new IPEndPoint(Address, 0));
                // Backlog of one pending connection. Only one accept is ever issued, so a single
                // client is served.
                listener.Start(1);

                Port = ((IPEndPoint)listener.LocalEndpoint).Port;

                // The continuation runs only if the accept succeeded. It stores the client and
                // starts the read chain.
                listener.AcceptTcpClientTask().ContinueWith(task =>
                {
                    currentClient = task.Result;
                    taskStream = new TaskStream(task.Result.GetStream(), TaskCreationOptions.None);
                    KeepReading();
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
            });
        }

        /// <summary>
        /// If inputPatterns already contains the pattern, the existing handler is replaced.
        /// </summary>
        /// <param name="regexPattern"></param>
        /// <param name="inputHandler"></param>
        private void AddRegex(string regexPattern, object inputHandler, AllowedInput whenToConsider)
        {
            if (inputPatterns.ContainsKey(regexPattern))
            {
                inputPatterns.Remove(regexPattern);
            }

            var newHandler = new InputHandler
            {
                InputAction = inputHandler,
                MatchingRule = regexPattern,
                RegexMatching = true,
                WhenToConsider = whenToConsider,
            };
            
            inputPatterns.Add(regexPattern, newHandler);
        }

        private void KeepReading()
        {
            try
            {
                // Each pass requests up to 0x10000 = 65536 bytes and parses them before it issues
                // the next read, so commands are handled in arrival order.
                if (taskStream.CanRead)
                {
                    taskStream.Read(0x10000).ContinueWith(readTask =>
                    {
                        try
                        {
                            ParseBytes(readTask.Result);
                            // A zero-length read signals end of stream and ends the chain.
                            // ParseBytes on it only stores the carried tail again.
                            if (readTask.Result.Length != 0)
                            {
                                KeepReading();
                            }
                        }
                        catch (AggregateException ex)
                        {
                            // Marks every inner exception handled, so a failed read ends the chain
                            // without rethrowing. Other exception types, such as the one
                            // HandleResponse throws for an unknown handler type, escape the
                            // continuation and also end the chain.
                            ex.Handle((e) => true);
                        }
                    }, TaskContinuationOptions.OnlyOnRanToCompletion
                    );
                }
            }
            catch (Exception)
            {
            }
        }

        private void ParseBytes(byte[] read)
        {
            // A command split across reads is finished by the next read: the bytes after the last
            // zero byte are kept and put in front of it.
            var bytes = unfinishedCommand.Concat(read).ToArray();
            int commandStart = 0;

            // The kept bytes hold no zero byte and were counted already, so the scan starts after
            // them.
            for (int i = unfinishedCommand.Length; i < bytes.Length; i++)
            {
                // Only new bytes are counted. On reaching the limit the scan breaks, and the rest
                // of this read stays unscanned in unfinishedCommand.
                if (++numberOfBytesReceived >= numberOfBytesBeforeDisconnect)
                {
                    Disconnect();
                    break;
                }

                // Example: a read of 'a','b',0,'c' dispatches "ab" at i = 2 and keeps ['c']. A
                // following read of [0] gives ['c',0], the scan starts at 1 and dispatches "c".
                if (bytes[i] == 0)
                {
                    // commandStart < i skips the empty commands left by consecutive zero bytes.
                    // After a disconnect, commands are still scanned and counted but not
                    // dispatched.
                    if (commandStart < i && IsConnected)
                    {
                        ParseCommandAndSendResponse(Encoding.GetString(bytes, commandStart, i - commandStart));
                    }

                    // The next command starts after the zero byte; the loop moves i on to it.
                    commandStart = i + 1;
                }
            }
            // When the read ended with a zero byte, commandStart equals bytes.Length and nothing
            // is carried over.
            unfinishedCommand = bytes.Skip(Math.Min(commandStart, bytes.Length)).ToArray();
        }

        private void ParseCommandAndSendResponse(string command)
        {
            if (ReceivedCommand != null)
            {
                ReceivedCommand(command);
            }

            if (ShutUp)
            {
                return;
            }

            bool serviced;
            // For "12 SCENE*A GET", id is "12 " with its trailing space kept, so replies can be id
            // + text, and cmd is "SCENE*A GET". With no space, id is "" and cmd is the whole
            // command.
            string id = command.Substring(0, command.IndexOf(' ') + 1);
            string cmd = command.Substring(command.IndexOf(' ') + 1);
            int cmdid;

            // int.TryParse allows trailing white space, so "12 " parses. A non-numeric first word,
            // or an empty id, resets id to empty and cmd to the full text.
            if (!int.TryParse(id, out cmdid))
            {
                id = "";
                cmd = command;
            }

            if ("-1 ".Equals(id))//standard viz-protocol for a command used to keep session alive
            {
                // Keep-alive commands go only to Command handlers and get no automatic reply, not
                // even the acknowledgement.
                HandleCommand(id, command);
                return;
            }

            string exactResponse;
            // The exact lookup uses cmd, the text without the id, while HandleResponse matches
            // patterns against the full command.
            if (responseStrings.TryGetValue(cmd, out exactResponse))
            {
                Response(id + exactResponse);
                serviced = true;
            }
            else
            {
                serviced = HandleResponse(id, command);
            }

            if (!serviced)
            {
                // Unmatched commands get an acknowledgement that echoes the text before the first
                // space (all of it when there is none).
                Response(command.Split(' ')[0] + " RECEIVED OK");
            }
        }

        private void HandleCommand(string id, string command)
        {
            // Only handlers flagged for Command are tried, and the first match ends the loop.
            // Handler objects of other types are ignored, and nothing is sent unless the handler
            // sends it itself.
            foreach (KeyValuePair<string, InputHandler> pattern in this.inputPatterns)
            {
                if (pattern.Value.ConsiderFor(AllowedInput.Command) && System.Text.RegularExpressions.Regex.Match(command, pattern.Key).Success)
                {
                    object response = pattern.Value.InputAction;
                    if (response is Action<VizMock, string, string>)
                    {
                        (response as Action<VizMock, string, string>)(this, id, command);
                        return;
                    }

                    if (response is InputAction)
                    {
                        (response as InputAction).HandleInput(this, AllowedInput.Command, id, command);
                    }

                    return;
                }
            }
        }

        private bool HandleResponse(string id, string command)
        {
            foreach (KeyValuePair<string, InputHandler> pattern in this.inputPatterns)
            {
                if (pattern.Value.ConsiderFor(AllowedInput.Response) && System.Text.RegularExpressions.Regex.Match(command, pattern.Key).Success)
                {
                    object response = pattern.Value.InputAction;
                    // byte[] handlers are written unchanged, without the id and without a zero
                    // terminator.
                    if (response is byte[])
                    {
                        Response(response as byte[]);
                    }
                    else if (response is string)
                    {
                        Response(id + (string)response);
                    }
                    else if (response is Func<string, string>)
                    {
                        Response(id + (response as Func<string, string>)(command));
                    }
                    else if (response is Func<string, VizResponse<string>>)
                    {
                        var resp = (response as Func<string, VizResponse<string>>)(command);
                        // Uses the id carried in the VizResponse, joined by a space, instead of
                        // the received one.
                        Response(resp.Id + " " + resp.PayLoad);
                    }
                    else if (response is Action<VizMock, string, string>)
                    {
                        (response as Action<VizMock, string, string>)(this, id, command);
                    }
                    else if (response is InputAction)
                    {
                        var inputAction = response as InputAction;
                        // The returned string is prefixed with the id and sent. The base
                        // InputAction returns an empty string, which gives a reply of just the id.
                        Response(id + inputAction.HandleInput(this, AllowedInput.Response, id, command));
                    }
                    else if(response is MultipleResponses)
                    {
                        foreach (var singleResponse in (response as MultipleResponses).Responses)
                        {
                            Response(id + singleResponse);
                        }
                    }
                    else
                    {
                        // Any other handler object stops dispatch with an exception, which ends
                        // the read chain as described in KeepReading.
                        throw new Exception("Unknown response data type for: " + pattern.Key);
                    }

                    // Also true for actions that send nothing, so those commands get no
                    // acknowledgement.
                    return true;
                }
            }
            
            // False makes ParseCommandAndSendResponse send the RECEIVED OK acknowledgement.
            return false;
        }

        private void Response(byte[] bytes)
        {
            // Writes in blocks of at most MaxSendBlockSize: 300000 bytes with the default 131072
            // go out as 131072, 131072 and 37856. The do-while issues one zero-length Write for an
            // empty array. Any exception drops the remaining blocks.
            var start = 0;
            var numSent = 0;
            
            try
            {
                do
                {
                    var numToSend = Math.Min(MaxSendBlockSize, bytes.Length - start);
                    taskStream.Write(bytes, start, numToSend);
                    numSent += numToSend;
                    start += numToSend;
                }
                while (numSent < bytes.Length);
            }
            catch (Exception)
            {
            }
        }

        private void Response(string command) 
        {
            // The extra byte stays zero and is the same terminator ParseBytes splits on, so "7 OK"
            // becomes 5 bytes ending in 0.
            var buffer = new byte[Encoding.GetByteCount(command) + 1];
            Encoding.GetBytes(command, 0, command.Length, buffer, 0);
            Response(buffer);
        }

        /// <summary>
        /// Wraps the strings so HandleResponse can tell them apart from a single string reply.
        /// </summary>
        private class MultipleResponses
        {
            public MultipleResponses(params string[] responses) { this.Responses = responses; }
            public string[] Responses { get; private set; }
        }
    }
}
