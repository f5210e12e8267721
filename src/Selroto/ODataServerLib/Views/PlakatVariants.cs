/*
 * Exposes the PlakatVariants entity set, keyed by row_id, as one
 * ODataServerLib.Tables.PlakatVariants row. The row is created lazily on read, and assignments are
 * reported through OnPropertyChanged.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View PlakatVariants of the service: one row per join of plakat_variants.
    /// </summary>
    [EntitySetAttribute("PlakatVariants")]
    [DataServiceKeyAttribute("row_id")]
    public class PlakatVariants : View
    {
        private ODataServerLib.Tables.PlakatVariants _plakat_variants;

        public ODataServerLib.Tables.PlakatVariants plakat_variants
        {
            // A null field causes a new empty PlakatVariants to be created and kept, so reads
            // never return null.
            get { return this._plakat_variants ?? (this._plakat_variants = new ODataServerLib.Tables.PlakatVariants()); }
            set
            {
                this._plakat_variants = value;
                this.OnPropertyChanged("plakat_variants");
            }
        }
    }
}
