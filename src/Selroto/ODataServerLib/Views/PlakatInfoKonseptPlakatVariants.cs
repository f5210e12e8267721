/*
 * Joins plakat_variants, konsept and plakat_info into the PlakatInfoKonseptPlakatVariants entity
 * set, keyed by row_id. Each of the three rows is held in its own field. Its property returns a
 * newly created empty row when the field is still null. On assignment, the property stores the
 * value and then raises OnPropertyChanged with the property name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatInfoKonseptPlakatVariants of the service: one row per join of plakat_variants, konsept, plakat_info.
    /// </summary>
    [EntitySetAttribute("PlakatInfoKonseptPlakatVariants")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatInfoKonseptPlakatVariants : View
    {
        /// <summary>
        /// These fields are null until a getter creates their rows or a setter assigns them.
        /// </summary>
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;
        private ODataServerLib.Tables.Konsept _konsept;
        private ODataServerLib.Tables.PlakatInfo _plakat_info;

        public ODataServerLib.Tables.PlakatVariants plakat_variants
        {
            // The lazy creation here does not raise OnPropertyChanged; only the setter does.
            get { return this._plakat_variants ?? (this._plakat_variants = new ODataServerLib.Tables.PlakatVariants()); }
            set
            {
                this._plakat_variants = value;
                this.OnPropertyChanged("plakat_variants");
            }
        }

        public ODataServerLib.Tables.Konsept konsept
        {
            get { return this._konsept ?? (this._konsept = new ODataServerLib.Tables.Konsept()); }
            set
            {
                // Assigning null clears the field. The next read of konsept then returns a fresh
                // empty Konsept.
                this._konsept = value;
                this.OnPropertyChanged("konsept");
            }
        }

        public ODataServerLib.Tables.PlakatInfo plakat_info
        {
            get { return this._plakat_info ?? (this._plakat_info = new ODataServerLib.Tables.PlakatInfo()); }
            set
            {
                this._plakat_info = value;
                // The literal has to match the property name plakat_info, because it is the only
                // thing identifying which property changed.
                this.OnPropertyChanged("plakat_info");
            }
        }
    }
}
