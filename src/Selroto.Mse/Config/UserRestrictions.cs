/*
 * Reads user restriction flags from a restrictions model obtained from the connection at a given
 * path and exposes them as booleans. A lookup goes from category to restriction name and then
 * through bool.TryParse, and any miss along the way yields false. The page category may only
 * appear after construction, so the class watches the category dictionary and attaches or detaches
 * a handler on the page category's restrictions. That handler turns changed keys into
 * notifications for the matching properties, and the model's IsComplete changes are passed through
 * too.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.Config.Model;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Config
{
    /// <summary>
    /// This object loads and maintains the state of user restricrions.
    /// For now the available restrictions are quite known and are defined in XML.
    /// But the way this object is designed will allow for inclusion of different
    /// restrictions that were not forseen in the beginning.
    /// </summary>
    public class UserRestrictions : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Set once in the constructor; every flag and notification in this class comes from this
        /// one model.
        /// </summary>
        private readonly UserRestrictionsModel model;

        public UserRestrictions(MseConnection mseConnection, string restrictionsPath)
        {
            model = mseConnection.GetOrCreateObject<UserRestrictionsModel>(restrictionsPath);

            // The subscription to the categories comes before the check for an existing page
            // entry. Together they cover a page category that is present now and one that is added
            // later.
            model.Categories.CollectionChanged += OnCategoriesCollectionChanged;
            model.PropertyChanged += OnModelPropertyChanged;

            //Need to register for when we join collections
            UserRestrictionsModel.Category categoryRestrictions;
            if (model.Categories.TryGetValue("page", out categoryRestrictions))
            {
                categoryRestrictions.Restrictions.CollectionChanged += OnPageRestrictionsCollectionChanged;
            }
        }


        public bool IsComplete { get { return model.IsComplete; } }

        /// <summary>
        /// Each flag reads its own key in the page category. For example, if page:takeout holds
        /// "True", TakeOut is true; if the key is missing, TakeOut is false.
        /// </summary>
        public bool TakeOut { get { return GetRestriction("page", "page:takeout"); } }

        public bool DirectTakeOutFromPagelist { get { return GetRestriction("page", "page:direct_takeout"); } }

        public bool DirectTakeOutFromPlaylist { get { return GetRestriction("page", "playlist:direct_take_out_selected"); } }

        public bool RenamePages { get { return GetRestriction("page", "show:rename_page"); } }


        /// <summary>
        /// Parsing follows bool.TryParse, which ignores case. "true" and "TRUE" give true, while
        /// "1", "yes" or a null value fail to parse and give false, the same as a missing category
        /// or key. So false means either "restricted off" or "not present".
        /// </summary>
        public bool GetRestriction(string categoryName, string restrictionName)
        {
            UserRestrictionsModel.Category categoryRestrictions;
            if (!model.Categories.TryGetValue(categoryName, out categoryRestrictions)) return false;

            string restrictionValue;
            if (!categoryRestrictions.Restrictions.TryGetValue(restrictionName, out restrictionValue)) return false;

            bool value;
            if (!bool.TryParse(restrictionValue, out value)) return false;

            return value;
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsComplete is forwarded; other property changes on the model, such as a
            // replaced Categories dictionary, raise nothing here.
            if (e.PropertyName == "IsComplete")
            {
                FirePropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Only Add and Remove change the subscriptions. Replace and Reset actions leave the page
        /// handler as it was. The foreach casts each item to a key-value pair of name and category,
        /// so the dictionary must report its items in that form.
        /// </summary>
        private void OnCategoriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (KeyValuePair<string, UserRestrictionsModel.Category> newItem in e.NewItems)
                {
                    if (newItem.Key == "page")
                    {
                        newItem.Value.Restrictions.CollectionChanged += OnPageRestrictionsCollectionChanged;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (KeyValuePair<string, UserRestrictionsModel.Category> oldItem in e.OldItems)
                {
                    if (oldItem.Key == "page")
                    {
                        // Detaching when the page category is removed keeps the handler from
                        // firing for a category that is no longer in the dictionary.
                        oldItem.Value.Restrictions.CollectionChanged -= OnPageRestrictionsCollectionChanged;
                    }
                }
            }
        }

        private void OnPageRestrictionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Replace report the new items and Remove reports the old ones. Any other
            // action, such as Move or Reset, gives null and nothing is raised.
            var items = e.Action == NotifyCollectionChangedAction.Replace ||
                        e.Action == NotifyCollectionChangedAction.Add
                               ? e.NewItems
                               : e.Action == NotifyCollectionChangedAction.Remove
                                     ? e.OldItems
                                     : null;

            if (items == null) return;

            // Keys other than the four below are ignored. For example, replacing page:takeout
            // "False" with "True" raises TakeOut, and TrioSettings then reports IsComplete.
            foreach (KeyValuePair<string, string> item in items)
            {
                // These keys must match the ones the getters above pass to GetRestriction; a new
                // flag needs both a getter and a case here.
                switch (item.Key)
                {
                    case "page:takeout":
                        FirePropertyChanged("TakeOut");
                        break;

                    case "page:direct_takeout":
                        FirePropertyChanged("DirectTakeOutFromPagelist");
                        break;

                    case "playlist:direct_take_out_selected":
                        FirePropertyChanged("DirectTakeOutFromPlaylist");
                        break;

                    case "show:rename_page":
                        FirePropertyChanged("RenamePages");
                        break;
                }
            }
        }
    }
}
