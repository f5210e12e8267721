/*
 * Event data type that adds no members to EventArgs.
 */
using System;

namespace Selroto.Data.Vdf
{
    public class FieldValueChangedEventArgs : EventArgs
    {
        public FieldValueChangedEventArgs() : base()
        {
        }
    }
}
