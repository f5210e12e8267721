/*
 * Holds one error or warning record bound from XML: Type takes the node's name, Description the
 * bound "description" value, and ErrorMessage and WarningMessage the text under the "error" and
 * "warning" sub-paths. Each setter goes through Set with an expression naming the property, so a
 * change notification names the right member.
 */
namespace Selroto.Mse.Playlist.Model
{
    using MseClient.XmlBindings;
    using Collections;

    public class ErrorMessagesModel : NotifyPropertyChangedBase
    {
        private string type;
        private string description;
        private string errorMessage;
        private string warningMessage;


        [BindName]
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                this.Set(ref type, value, () => Type);
            }
        }
        [Bind("description")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                this.Set(ref description, value, () => Description);
            }
        }

        /// <summary>
        /// When the node has no "error" child, this property keeps whatever value it already had,
        /// such as null.
        /// </summary>
        [BindText(SubPath = "error")]
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                this.Set(ref errorMessage, value, () => ErrorMessage);
            }
        }
        [BindText(SubPath = "warning")]
        public string WarningMessage
        {
            get
            {
                return warningMessage;
            }
            set
            {
                this.Set(ref warningMessage, value, () => WarningMessage);
            }
        }
    }
}
