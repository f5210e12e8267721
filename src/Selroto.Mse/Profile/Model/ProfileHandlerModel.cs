/*
 * Describes one profile handler with three bound strings: Name from BindName, a "want" value, and
 * the handler name taken from the element text through BindText. Setters go through the base Set
 * helper so bound updates raise change notifications.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.Model
{
    public class ProfileHandlerModel : NotifyPropertyChangedBase
    {
        private string name;
        [BindName]
        public string Name 
        { 
            get  
            { 
                return name; 
            } 

            set  
            {
                Set(ref name, value, () => Name); 
            } 
        }

        private string want;
        [Bind("want")]
        public string Want 
        { 
            get  
            { 
                return want; 
            } 

            set  
            {
                Set(ref want, value, () => Want); 
            } 
        }

        private string handlerName;
        /// <summary>
        /// Filled from the bound text rather than from a named value, unlike Name and Want.
        /// </summary>
        [BindText]
        public string HandlerName 
        { 
            get  
            { 
                return handlerName; 
            } 

            set  
            { 
                Set(ref handlerName, value, () => HandlerName);
            } 
        }

        /// <summary>
        /// Fields start null, so before binding this returns null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }       
    }
}
