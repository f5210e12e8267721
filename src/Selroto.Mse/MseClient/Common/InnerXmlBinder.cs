namespace Selroto.Mse.MseClient.Common
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.XmlBindings;

    /// <summary>
    ///   Used when binding to an inner xml string.
    /// </summary>
    public class InnerXmlBinder : NotifyPropertyChangedBase
    {
        #region backing variables

        private string innerXml;

        #endregion backing variables

        #region properties

        /// <summary>
        ///  Gets or sets the InnerXml. Used with [BindInnerXml] when binding.
        /// </summary>
        [BindInnerXml]
        public string InnerXml
        {
            get
            {
                return this.innerXml;
            }

            set
            {
                this.Set(ref this.innerXml, value, "InnerXml");
            }
        }
        #endregion properties
    }
}
