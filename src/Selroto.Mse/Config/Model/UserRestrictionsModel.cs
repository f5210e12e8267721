/*
 * Holds user restrictions as two levels of observable dictionaries: categories keyed by name, each
 * holding restriction values keyed by name as raw strings. Both levels are bound as children.
 * Parsing those strings into booleans is left to UserRestrictions.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Config.Model
{
    public class UserRestrictionsModel : VdomNodeBase, ICompletable
    {
        public UserRestrictionsModel()
        {
        }

        private bool isComplete;

        #region Model-bound properties

        /// <summary>
        /// UserRestrictions subscribes to this dictionary's CollectionChanged once, in its
        /// constructor, so it keeps listening to the instance it saw then.
        /// </summary>
        [BindChildren]
        public ObservableDictionary<string, Category> Categories
        {
            get { return categories; }
            set { Set(ref categories, value, "Categories"); }
        }

        public class Category : VdomNodeBase
        {
            [BindChildren]
            public ObservableDictionary<string, string> Restrictions
            {
                get { return restrictions; }
                set { Set(ref restrictions, value, "Restrictions"); }
            }

            /// <summary>
            /// Starts empty, not null, so a lookup on a category that has not been filled simply
            /// misses.
            /// </summary>
            private ObservableDictionary<string, string> restrictions = new ObservableDictionary<string, string>();
        }

        public bool IsComplete
        {
            get { return isComplete; }
            set { Set(ref isComplete, value, "IsComplete"); }
        }

        /// <summary>
        /// Created at construction, so Categories is never null and TryGetValue can be called on an
        /// unloaded model.
        /// </summary>
        private ObservableDictionary<string, Category> categories = new ObservableDictionary<string, Category>();

        #endregion
    }
}
