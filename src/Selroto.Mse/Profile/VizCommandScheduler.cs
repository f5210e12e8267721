/*
 * Runs one command either on a channel in a profile or on a named handler by writing a temporary
 * subtree to the connection, scheduling it, and waiting for the answer to appear in a bound node.
 * The private constructor builds the paths, the timeout timer, the response binding and the
 * response logic; each public constructor then stores its target, builds the matching run logic
 * and schedules it. The response logic writes ResponseTag followed by the command's response into
 * the answer node, and the Answer setter accepts only tagged values. A real answer or the timeout
 * both end in HandleAnswer, which stops the timer, stores the text, raises AnswerAvailable and
 * deletes the temporary subtree.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Threading;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile
{
    public class VizCommandScheduler : NotifyPropertyChangedBase
    {
        public delegate void VizCommandSchedulerAnswer(VizCommandScheduler scheduler);

        private const string ReqIdVariableName = "reqid";
        private const string AnswerNodeName = "answer";

        internal const string ResponseTag = "[__RESPONSE__]";

        /// <summary>
        /// Shared by all instances; each new scheduler takes the current value as its ReqId and
        /// increments it, starting from 0.
        /// </summary>
        private static Int32 requestIdCounter;

        private readonly MseConnection mse;
        private readonly DispatcherTimer timer;
        private readonly string tempPath;
        private readonly string runPath;
        private readonly string responseLogicPath;
        private readonly string responsePath;
        private readonly string answerPath;

        private string answer;

        public VizCommandScheduler(MseConnection mse, string profilePath, string channel, string cmd, int timeout = 0)
            : this(mse, cmd, timeout)
        {
            // Must be set before ConstructChannelRunLogic, which writes both values into the run
            // node.
            ProfilePath = profilePath;
            Channel = channel;

            ConstructChannelRunLogic();
            ScheduleCommand();
        }

        public VizCommandScheduler(MseConnection mse, string handlerName, string cmd, int timeout = 0)
            : this(mse, cmd, timeout)
        {
            HandlerName = handlerName;

            ConstructHandlerRunLogic();
            ScheduleCommand();
        }

        private VizCommandScheduler(MseConnection mse, string cmd, Int32 timeout)
        {
            ReqId = requestIdCounter++;

            // With machine name "PC1" and ReqId 3, the root is "/temp/tempPC1/viz_cmd3/" and the
            // answer path is "/temp/tempPC1/viz_cmd3/response/answer".
            tempPath = "/temp/temp" + Environment.MachineName + "/viz_cmd" + ReqId + "/";
            runPath = TempPath + "run_node";
            responseLogicPath = TempPath + "get_response";
            responsePath = TempPath + "response";
            answerPath = ResponsePath + '/' + AnswerNodeName;

            this.mse = mse;

            Command = cmd;

            timer = new DispatcherTimer();
            timer.Tick += HandleTimeout;
            // timeout is in milliseconds: 5000 waits five seconds, and 0 falls back to one minute.
            timer.Interval = (timeout == 0) ? new TimeSpan(0, 1, 0) : new TimeSpan(0, 0, 0, 0, timeout);
            
            // Binding the response node lets a value written to its answer child reach the Answer
            // setter.
            mse.Load(this, ResponsePath, false);

            ConstructResponseLogic();
        }

        public event VizCommandSchedulerAnswer AnswerAvailable;

        public string ProfilePath { get; private set; }
        public string Channel { get; private set; }
        public string HandlerName { get; private set; }
        public string Command { get; private set; }
        public Int32 ReqId { get; private set; }

        [BindText(SubPath = AnswerNodeName)]
        public string Answer
        {
            get
            {
                return answer;
            }
            set
            {
                // Values without the tag, such as the empty answer entry created during setup, are
                // ignored; "[__RESPONSE__]OK" passes "OK" to HandleAnswer.
                if (value == null || !value.StartsWith(ResponseTag))
                    return;
                HandleAnswer(value.Substring(ResponseTag.Length));
            }
        }

        internal string TempPath { get { return tempPath; } }
        internal string RunPath { get { return runPath; } }
        internal string ResponseLogicPath { get { return responseLogicPath; } }
        internal string ResponsePath { get { return responsePath; } }
        internal string AnswerPath { get { return answerPath; } }

        private void HandleAnswer(string value)
        {
            // Stopping first keeps a later tick from reporting a timeout for a command that has
            // answered.
            timer.Stop();

            answer = value;

            if (AnswerAvailable != null)
                AnswerAvailable(this);

            // Deletion comes after the handlers run; the answer itself stays in the field.
            mse.RemovePath(TempPath, true);
        }

        private void HandleTimeout(object sender, EventArgs args)
        {
            // For example, "ERROR: failed to run command X for channel C in profile P." or "...
            // for handler H." when no channel is set.
            HandleAnswer("ERROR: failed to run command " + Command + " for " + (String.IsNullOrEmpty(Channel) ? "handler " + HandlerName : "channel " + Channel + " in profile " + ProfilePath) + ".");
        }

        private void ScheduleCommand()
        {
            // The request id goes along as the "reqid" variable of the scheduled run node.
            var vars = new Dictionary<string, string> { { ReqIdVariableName, ReqId.ToString() } };
            mse.Schedule(RunPath, String.Empty, vars);

            // The timer starts only after scheduling, so the timeout counts from when the command
            // was sent.
            timer.Start();
        }

        private void ConstructChannelRunLogic()
        {
            mse.EnsurePathExists(RunPath);

            var channelElement = new XElement("entry", new XAttribute("name", "execution_group"), Channel);
            var vizElement = new XElement("viz", Command);
            // Builds an env element for the profile whose forked_exec holds the execution_group
            // entry naming the channel and the viz element carrying the command.
            var profileElement = new XElement("env",
                new XAttribute("profile", ProfilePath),
                new XElement("forked_exec", channelElement, vizElement)
            );
            var runElement = new XElement("entry",
                new XAttribute("name", "run_node"),
                profileElement
            );

            // vizElement is already part of the tree, so adding the logic attribute here still
            // shows up in the serialized XML.
            vizElement.SetAttributeValue("logic", ResponseLogicPath);

            mse.ReplaceWithXml(RunPath, runElement.ToString());
        }

        private void ConstructHandlerRunLogic()
        {
            mse.EnsurePathExists(RunPath);

            // The handler form has no profile or channel; the viz element names the handler
            // through its instance attribute.
            var vizElement = new XElement(
                "viz",
                new XAttribute("logic", ResponseLogicPath),
                new XAttribute("instance", HandlerName),
                Command
            );

            var runElement = new XElement("entry", new XAttribute("name", "run_node"), vizElement);

            mse.ReplaceWithXml(RunPath, runElement.ToString());
        }

        private void ConstructResponseLogic()
        {
            // Both nodes are created first so ReplaceWithXml has a node at each path to replace.
            mse.EnsurePathExists(ResponsePath);
            mse.EnsurePathExists(ResponseLogicPath);

            var responseElement = new XElement(
                "entry",
                new XAttribute("name", "response"),
                new XElement("entry", new XAttribute("name", AnswerNodeName))
            );

            mse.ReplaceWithXml(ResponsePath, responseElement.ToString());

            // The set writes ResponseTag followed by the "response" variable into the answer path,
            // which is how a tagged value reaches the Answer setter.
            var setElement = new XElement(
                "set",
                new XElement("path", AnswerPath),
                new XElement("value", ResponseTag, new XElement("var", "response"))
            );

            var getResponseElement = new XElement("entry", new XAttribute("name", "get_response"), setElement);

            mse.ReplaceWithXml(ResponseLogicPath, getResponseElement.ToString());
        }
    }
}
