/*
 * Joins a plakat_info row and a plakat_variants row into one entity of the
 * PlakatVariantsPlakatInfo set, keyed by row_id. Each property creates its row on first read if it
 * is missing. Each property stores an assignment before raising OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatVariantsPlakatInfo of the service: one row per join of plakat_info, plakat_variants.
    /// </summary>
    [EntitySetAttribute("PlakatVariantsPlakatInfo")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatVariantsPlakatInfo : View
    {
        /// <summary>
        /// The field order matches the join list in the summary, and both fields start null.
        /// </summary>
        private ODataServerLib.Tables.PlakatInfo _plakat_info;
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;

        public ODataServerLib.Tables.PlakatInfo plakat_info
        {
            // When _plakat_info is null, this creates a new empty PlakatInfo and returns it, and
            // the same instance is reused on later reads.
            get { return this._plakat_info ?? (this._plakat_info = new ODataServerLib.Tables.PlakatInfo()); }
            set
            {
                this._plakat_info = value;
                this.OnPropertyChanged("plakat_info");
            }
        }

        public ODataServerLib.Tables.PlakatVariants plakat_variants
        {
            get { return this._plakat_variants ?? (this._plakat_variants = new ODataServerLib.Tables.PlakatVariants()); }
            set
            {
                // Assigning null is stored as is, and the next read recreates an empty
                // PlakatVariants.
                this._plakat_variants = value;
                this.OnPropertyChanged("plakat_variants");
            }
        }
    }
}
