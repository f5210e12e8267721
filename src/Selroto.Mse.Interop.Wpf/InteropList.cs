/*
 * Holds a List<string> behind the IInteropList interface so string lists can cross the COM
 * boundary. Other guest modules cast the interface back to InteropList and read InternalList
 * directly.
 */
using System.Collections.Generic;


namespace Selroto.Mse.Interop.Wpf
{
    public class InteropList : IInteropList
    {
        public InteropList()
        {
            InternalList = new List<string>();
        }

        /// <summary>
        /// Items are added one by one into a new list, so later changes to the source sequence do
        /// not reach this list; a null source throws on enumeration.
        /// </summary>
        public InteropList(IEnumerable<string> list)
        {
            InternalList = new List<string>();
            foreach (var item in list)
                InternalList.Add(item);
        }

        public List<string> InternalList { get; private set; }

        public void Add(string item)
        {
            InternalList.Add(item);
        }

        public int Count()
        {
            return InternalList.Count;
        }

        public string GetItemAt(int index)
        {
            // An index outside 0..Count()-1 throws ArgumentOutOfRangeException from the underlying
            // list.
            return InternalList[index];
        }

    }
}
