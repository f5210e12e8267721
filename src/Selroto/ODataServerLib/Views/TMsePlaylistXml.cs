namespace ODataServerLib.Views {
    using System;
    using System.Data.Services.Common;
    using System.CodeDom.Compiler;
    using ODataServerLib.Tables;
    
    
    /// <summary>
    /// There are no comments for TMsePlaylistXml in the schema.
    /// </summary>
    [EntitySetAttribute("TMsePlaylistXml")]
    [DataServiceKeyAttribute("row_id")]
    public class TMsePlaylistXml : View {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private ODataServerLib.Tables.TMsePlaylistXml _t_mse_playlist_xml;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private bool _t_mse_playlist_xmlInitialized;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static TMsePlaylistXml CreateTMsePlaylistXml(System.Guid row_id, System.Guid transaction_id) {
            return new TMsePlaylistXml() {
                row_id = row_id,
                transaction_id = transaction_id};
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public ODataServerLib.Tables.TMsePlaylistXml t_mse_playlist_xml {
            get {
                if (((this._t_mse_playlist_xml == null) 
                            && (this._t_mse_playlist_xmlInitialized == false))) {
                    this._t_mse_playlist_xml = new ODataServerLib.Tables.TMsePlaylistXml();
                    this._t_mse_playlist_xmlInitialized = true;
                }
                return this._t_mse_playlist_xml;
            }
            set {
                this._t_mse_playlist_xml = value;
                this._t_mse_playlist_xmlInitialized = true;
                this.OnPropertyChanged("t_mse_playlist_xml");
            }
        }
    }
}
