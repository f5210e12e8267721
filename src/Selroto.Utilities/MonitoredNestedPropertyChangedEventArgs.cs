/*
 * Carries one change of a monitored nested property: the old and new values, and whether the chain
 * of parent objects leading to it currently exists. Only this assembly can construct it.
 */
using System;
using System.Runtime.CompilerServices;
using Selroto.Collections;

namespace Selroto.Utilities
{
    public class MonitoredNestedPropertyChangedEventArgs<TProperty> : EventArgs
    {
        internal MonitoredNestedPropertyChangedEventArgs(bool doesParentObjectExist, TProperty oldValue, TProperty newValue)
        {
            DoesParentObjectExist = doesParentObjectExist;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool DoesParentObjectExist { get; private set; }
        public TProperty OldValue { get; private set; }
        public TProperty NewValue { get; private set; }
    }
}
