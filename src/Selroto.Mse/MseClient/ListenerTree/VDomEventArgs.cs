/*
 * Carries one change notification: the event type, the full path and the part of it below the
 * receiving node. It also holds the raw value bytes and an optional name, position, source command
 * and dispatcher list. Each wider constructor chains to the narrower one and sets one more
 * property, so properties a constructor does not take keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Collections.Trees;
namespace Selroto.Mse.MseClient.ListenerTree
{
    public class VDomEventArgs : EventArgs
    {
        public VDomEventArgs(VdomEventType eventType, string fullPath, string subPath, byte[] value, string name)
        {
            EventType = eventType;
            FullPath = fullPath;
            SubPath = subPath;
            Value = value;
            Name = name;
        }

        public VDomEventArgs(VdomEventType eventType, string fullPath, string subPath, byte[] value, string name, Where where)
            : this(eventType, fullPath, subPath, value, name)
        {
            Where = where;
        }

        public VDomEventArgs(VdomEventType eventType, string fullPath, string subPath, byte[] value, string name, Where where, ICommand source)
            : this(eventType, fullPath, subPath, value, name, where)
        {
            SourceCommand = source;
        }

        public VDomEventArgs(VdomEventType eventType, string fullPath, string subPath, byte[] value, string name, Where where, ICommand source, IList<ElementDispatcher> items)
            : this(eventType, fullPath, subPath, value, name, where, source)
        {
            Items = items;
        }

        public VdomEventType EventType { get; private set; }

        public string FullPath { get; private set; }

        public string SubPath { get; private set; }

        public byte[] Value { get; private set; }

        private string valueString;
        public string ValueString
        {
            get
            {
                // Decoded as UTF-8 on first read and cached, so later reads return the same
                // string. A null Value yields an empty string; rename events carry the new element
                // name this way.
                return valueString ?? (valueString = Value != null ? Encoding.UTF8.GetString(Value) : string.Empty); 
            }
        }

        public string Name { get; private set; }

        public Where Where { get; private set; }


        public ICommand SourceCommand { get; private set; }

        public IList<ElementDispatcher> Items { get; private set; }

    }


}
