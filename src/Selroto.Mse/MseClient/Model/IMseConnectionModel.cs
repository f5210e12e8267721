/*
 * Defines the connection to the server's document tree. It covers connecting to a host and
 * reporting state, plus editing nodes by path: adding, inserting, moving, replacing and removing
 * children, and setting attributes and child text. Results come back through callbacks rather than
 * return values, for example the actual name given to an added child, the XML bytes of a path, or
 * whether a capability exists. It is disposable and raises property change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Selroto.Utilities.General;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.MseClient.Protocol.Commands;

namespace Selroto.Mse.MseClient.Model
{
    public interface IMseConnectionModel : IDisposable, INotifyPropertyChanged
    {
        ListenerTree.ListenerTree ListenerTree { get; }
        bool Connected { get; }
        ConnectionState ConnectionState { get; }
        bool AutoReconnect { get; set; }
        event EventHandler Finished;
        event EventHandler ConnectionFailed;

        void AddChild(string path, string xml, StringValueCallback actualNameCallback);
        /// <summary>
        /// Same as the overload above, except that the caller chooses the insertion point instead
        /// of taking the default.
        /// </summary>
        void AddChild(string path, string xml, Where insertionPoint, StringValueCallback actualNameCallback);
        void CheckForCapability(string capability, Action<bool> resultCallback);
        void Connect(string host);
        void EnsurePathExists(string path);
        /// <summary>
        /// When no depth is given, -1 is passed; ignoreError is handed on with the request.
        /// </summary>
        void GetXml(string path, XmlByteCallback callback, bool ignoreError, int depth = -1);
        /// <summary>
        /// The new child is placed next to the named sibling, before it when insertBefore is true
        /// and after it otherwise.
        /// </summary>
        void InsertChildAt(string path, string xml, string sibling, bool insertBefore, StringValueCallback actualNameCallback);
        void Move(string sourcePath, string targetParentPath, Where where, string existingChildPath);
        void RemovePath(string path, bool ignoreError);
        void Replace(string path, string xml);
        void Schedule(string path, string envPath, IDictionary<string, string> contextMap);
        void SendCommand(IList<string> parts, PlainTalkEventCallback callback);
        void SetAttribute(string path, string name, string value);
        void SetChildText(string path, string value);
        
    }
}
