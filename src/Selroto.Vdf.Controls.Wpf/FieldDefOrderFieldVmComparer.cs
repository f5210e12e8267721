namespace Selroto.Vdf.Controls.Wpf
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Selroto.Vdf.Modeling;

    /// <summary>
    /// FieldDef based Comparer for comparing field VMs.
    /// </summary>
    public class FieldDefOrderFieldVmComparer : IComparer<FieldVm>
    {
        /// <summary>
        /// The read only collection.
        /// </summary>
        private readonly ReadOnlyCollection<FieldDef> readOnlyCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDefOrderFieldVmComparer"/> class.
        /// </summary>
        /// <param name="readOnlyCollection">
        /// The read only collection.
        /// </param>
        public FieldDefOrderFieldVmComparer(ReadOnlyCollection<FieldDef> readOnlyCollection)
        {
            this.readOnlyCollection = readOnlyCollection;
        }

        /// <summary>
        /// Compares the specified fields.
        /// </summary>
        /// <param name="field1">
        /// The first field to compare.
        /// </param>
        /// <param name="field2">
        /// The second field to compare.
        /// </param>
        /// <returns>
        /// The <see cref="int"/> indicating whether field1 is before or after field2.
        /// </returns>
        public int Compare(FieldVm field1, FieldVm field2)
        {
            // Vms without a definition, or a comparer without a list, compare equal, which keeps
            // their relative position in a stable sort.
            if (this.readOnlyCollection == null || field1.FieldDef == null || field2.FieldDef == null)
            {
                return 0;
            }

            // A definition not in the list gets index -1 and so sorts before every listed
            // definition.
            int indexOfField1 = this.readOnlyCollection.IndexOf(field1.FieldDef);
            int indexOfField2 = this.readOnlyCollection.IndexOf(field2.FieldDef);

            if (indexOfField1 > indexOfField2)
            {
                return 1;
            }

            return indexOfField1 < indexOfField2 ?
                -1 : 0;
        }
    }
}
