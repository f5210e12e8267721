namespace Selroto.Mse.MseClient.XmlBindings
{
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Utilities.General;

    /// <summary>
    /// Represents data model (view model) specific for each Model instance and logically
    /// associates binding and the model data.
    /// This object manages "connected" BindBase-derived objects. Because, BindBase-derived objects
    /// declared as attributes of the userdefined objects and used to connect these objects and
    /// the underlied XML data. Internally the classes instantiate instance data models inherited
    /// from BindBaseInstanceData class.
    /// </summary>
    public abstract class BindBaseInstanceData : BindBase
    {
        #region Constructor

        /// <summary>
        /// Only derived bindings create instances. CreateInstanceData then builds the per-object
        /// data for each bound object.
        /// </summary>
        protected BindBaseInstanceData()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Return an index number (if any) that comes within the Binding Path after a # symbol. Set during the Binding Path parsing.
        /// </summary>
        internal int InstanceNumber { get; set; }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Construct a new instance data for the main BindBase-dervided handler.
        /// </summary>
        /// <param name="dispatcher">Dispatcher belongs to the user's object which instance data is constructing for.</param>
        internal abstract BindBase CreateInstanceData(ElementDispatcher dispatcher);

        #endregion
    }
}
