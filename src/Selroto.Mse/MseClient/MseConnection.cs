/*
 * Wraps an MseConnectionModel in a public facade. The command methods (add, insert, remove, set
 * text or attribute, schedule, get, replace) forward to the model, and the state, host, dispatcher
 * and counters are read straight through to it. Every constructor builds an MseCapabilities loaded
 * through the same model. Three of the four constructors also subscribe to the model's Finished
 * and PropertyChanged events and re-raise them from this object, adding ConnectionChanged whenever
 * the model reports a ConnectionState change. A per-connection service locator lets other code
 * attach services keyed by type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient
{
    /// <summary>
    /// Carries the state and host read from the model at the moment the event is raised. The
    /// constructor is internal, so only this assembly creates these.
    /// </summary>
    public class ConnectionStateChangedEventArgs
    {
        internal ConnectionStateChangedEventArgs(ConnectionState newState, string host)
        {
            State = newState;
            Host = host;
        }

        public ConnectionState State { get; private set; }

        public string Host { get; private set; }
    }

    public class MseConnection : NotifyPropertyChangedBase
    {
        private readonly MseConnectionModel mseConnectionModel;

        private readonly MseConnectionServiceLocator serviceLocator = new MseConnectionServiceLocator();

        public MseConnection(IPlainTalk protocol)
        {
            mseConnectionModel = new MseConnectionModel(protocol);

            SetupEventHandlers();
            SetupCapabilities();
        }

        /// <summary>
        /// This constructor never calls SetupEventHandlers, so a connection built this way never
        /// raises Finished or ConnectionChanged and does not forward the model's property changes.
        /// </summary>
        public MseConnection()
        {
            mseConnectionModel = new MseConnectionModel();
            SetupCapabilities();
        }

        public MseConnection(IPortableDispatcher disp)
        {
            mseConnectionModel = new MseConnectionModel(disp);

            SetupEventHandlers();
            SetupCapabilities();
        }

        /// <summary>
        /// Wraps an existing model instead of creating one, so several facades can share the same
        /// model and each one subscribes to its events.
        /// </summary>
        internal MseConnection(MseConnectionModel mseConnectionModel)
        {
            this.mseConnectionModel = mseConnectionModel;

            SetupEventHandlers();
            SetupCapabilities();
        }

        public event EventHandler Finished;

        public event ConnectionStateChangedEventHandler ConnectionChanged;

        public ConnectionState ConnectionState
        {
            get
            {
                return mseConnectionModel.ConnectionState;
            }
        }

        public string ConnectedHost
        {
            get
            {
                return mseConnectionModel.ConnectedHost;
            }
        }

        /// <summary>
        /// Set only by Connect, from the caller's argument. ConnectedHost, by contrast, reads the
        /// model's own value.
        /// </summary>
        public string HostString { get; private set; }

        public bool Synchronous
        {
            get
            {
                return mseConnectionModel.Synchronous;
            }
        }

        public IPortableDispatcher Dispatcher
        {
            get
            {
                return mseConnectionModel.Dispatcher;
            }
        }

        /// <summary>
        /// The setter writes straight into the model's counter; this object keeps no copy of its
        /// own.
        /// </summary>
        public int BytesReceived
        {
            get
            {
                return mseConnectionModel.BytesReceived;
            }

            set
            {
                mseConnectionModel.BytesReceived = value;
            }
        }

        public int CommandsSentCount
        {
            get
            {
                return mseConnectionModel.CommandsSentCount;
            }
        }

        public MseConnectionModel MseConnectionModel
        {
            get
            {
                return mseConnectionModel;
            }
        }

        public MseCapabilities Capabilities { get; private set; }

        public MseConnectionServiceLocator ServiceLocator
        {
            get
            {
                return serviceLocator;
            }
        }

        public void Connect(string hostName)
        {
            HostString = hostName;
            mseConnectionModel.Connect(hostName);
        }

        public void Disconnect()
        {
            mseConnectionModel.Disconnect();
        }

        public void AddChild(string path, string xml)
        {
            mseConnectionModel.AddChild(path, xml);
        }

        public void AddChild(string path, byte[] xml)
        {
            mseConnectionModel.AddChild(path, xml);
        }

        /// <summary>
        /// Uses AddChild with Where.First rather than InsertChildAt, so no sibling needs to be
        /// named.
        /// </summary>
        public void InsertChildFirst(string path, string xml)
        {
            mseConnectionModel.AddChild(path, xml, Where.First);
        }

        public void InsertChildAt(string path, string xml, string sibling, bool insertBefore)
        {
            mseConnectionModel.InsertChildAt(path, xml, sibling, insertBefore);
        }

        /// <summary>
        /// With ignoreError left false, the model is asked to report a failed removal; the flag is
        /// passed on unchanged.
        /// </summary>
        public void RemovePath(string path, bool ignoreError = false)
        {
            mseConnectionModel.RemovePath(path, ignoreError);
        }

        public void SetAttribute(string path, string name, string value)
        {
            mseConnectionModel.SetAttribute(path, name, value);
        }

        public void SetChildText(string path, string value)
        {
            mseConnectionModel.SetChildText(path, value);
        }

        public void IsPathExisting(string path, BoolCallback callback)
        {
            mseConnectionModel.IsPathExisting(path, callback);
        }

        public void EnsurePathExists(string path)
        {
            mseConnectionModel.EnsurePathExists(path);
        }

        public void Load(INotifyPropertyChanged targetObject, string path, bool logInexistent)
        {
            mseConnectionModel.LoadData(targetObject, path, logInexistent);
        }

        /// <summary>
        /// Returns the object already held at path in the model's listener tree when it is a T.
        /// Otherwise, including when the tree holds an object of another type there, a new T is
        /// created and loaded from path with logInexistent false, so a missing path is not logged.
        /// </summary>
        public T GetOrCreateObject<T>(string path)
            where T : INotifyPropertyChanged, new()
        {
            var ret = GetObjectAt(path);
            if (ret is T)
            {
                return (T)ret;
            }

            var toRet = new T();
            Load(toRet, path, false);

            return toRet;
        }

        public void Schedule(string path, string envPath, IDictionary<string, string> contextMap)
        {
            mseConnectionModel.Schedule(path, envPath, contextMap);
        }

        /// <summary>
        /// Schedules an xml fragment at the playlist root.
        /// </summary>
        /// <param name="xml">The xml fragment.</param>
        /// <param name="contextMap">an optional dictionary of context variables.</param>
        public void ScheduleXml(XElement xml, IDictionary<string, string> contextMap = null)
        {
            mseConnectionModel.ScheduleXml(xml, contextMap);
        }

        /// <summary>
        /// Reads from the model's ListenerTree, the same lookup GetOrCreateObject relies on to
        /// reuse objects.
        /// </summary>
        public object GetObjectAt(string path)
        {
            return mseConnectionModel.ListenerTree.GetObjectAt(path);
        }

        /// <summary>
        /// The XML arrives through valueProc rather than as a return value. The fixed false and -1
        /// arguments are passed to the model's GetXml as they stand.
        /// </summary>
        public void GetXmlAt(string path, XmlByteCallback valueProc)
        {
            mseConnectionModel.GetXml(path, valueProc, false, -1);
        }

        public void GetUriAt(string path, string collectionPath, StringValueCallback callback)
        {
            mseConnectionModel.GetUri(path, collectionPath, callback, true);
        }

        public void ReplaceWithXml(string path, string xml)
        {
            mseConnectionModel.Replace(path, xml);
        }

        public void ReplaceWithXml(string path, byte[] xml)
        {
            mseConnectionModel.Replace(path, xml);
        }

        private void SetupEventHandlers()
        {
            mseConnectionModel.Finished += MseFinished;
            mseConnectionModel.PropertyChanged += MsePropertyChanged;
        }

        private void MseFinished(object sender, EventArgs e)
        {
            if (Finished != null)
            {
                Finished(this, e);
            }
        }

        /// <summary>
        /// Every model property change is re-raised on this object under the same name. For
        /// ConnectionState, ConnectionChanged is raised first, with the state and host read back
        /// from the model after the change.
        /// </summary>
        private void MsePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionState" && ConnectionChanged != null) 
            {
                ConnectionChanged(this, new ConnectionStateChangedEventArgs(ConnectionState, ConnectedHost));
            }

            FirePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Runs in every constructor after the model field is assigned, because MseCapabilities
        /// starts loading through that model as soon as it is constructed.
        /// </summary>
        private void SetupCapabilities()
        {
            Capabilities = new MseCapabilities(mseConnectionModel);
        }
    }
}
