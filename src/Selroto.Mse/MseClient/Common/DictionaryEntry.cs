namespace Selroto.Mse.MseClient.Common
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.XmlBindings;

    /// <summary>
    /// Name-keyed entry whose text is its value.
    /// </summary>
    public class DictionaryEntry : NotifyPropertyChangedBase
    {
        #region instance

        private string key = string.Empty;
        private string keyvalue = string.Empty;

        #endregion instance

        #region properties

        /// <summary>
        /// Gets or sets the key of the entry.
        /// </summary>
        [BindName]
        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.Set(ref  this.key, value, "Key");
            }
        }

        /// <summary>
        /// Gets or sets the value of the entry.
        /// </summary>
        [BindText]
        public string Value
        {
            get
            {
                return this.keyvalue;
            }

            set
            {
                this.Set(ref this.keyvalue, value, "Value");
            }
        }

        #endregion properties
    }
}
