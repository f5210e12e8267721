/*
 * Wraps a FeedSelectMode together with the text shown for it and, for Link mode, the rel string it
 * selects. The constructor sets all three properties once. Equality compares only DisplayText, so
 * two Link entries with the same rel are equal.
 */
using System;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.CollectionPicker.Wpf
{
    public class FeedSelectModeViewModel : IEquatable<FeedSelectModeViewModel>
    {
        public FeedSelectModeViewModel(FeedSelectMode mode, string linkRel = null)
        {
            Mode = mode;
            switch (mode)
            {
                case FeedSelectMode.NotSpecified:
                    DisplayText = "None";
                    break;
                    case FeedSelectMode.AuthorEmail:
                    DisplayText = "Author Email";
                    break;
                    case FeedSelectMode.AuthorName:
                    DisplayText = "Author Name";
                    break;
                    case FeedSelectMode.AuthorUri:
                    DisplayText = "Author Uri";
                    break;
                    case FeedSelectMode.Link:
                    // Link is the only mode that needs a rel string; null or empty is rejected
                    // here.
                    if (string.IsNullOrEmpty(linkRel))
                        throw new ArgumentNullException("mode");
                    // For example, rel "alternate" gives "Link: alternate".
                    DisplayText = "Link: " + linkRel;
                    LinkRel = linkRel;
                    break;

                // Any other defined enum member shows its own name; a value outside the enum
                // throws ArgumentOutOfRangeException.
                default:
                    if (!Enum.IsDefined(typeof(FeedSelectMode), mode))
                        throw new ArgumentOutOfRangeException("mode", mode, "No DisplayText defined for: " + mode);
                    DisplayText = mode.ToString();
                    break;
            }
        }

        public string DisplayText { get; private set; }
        internal FeedSelectMode Mode { get; private set; }
        internal string LinkRel { get; private set; }

        /// <summary>
        /// Collections that use the default equality comparer, such as List IndexOf, match entries
        /// through this method by their shown text.
        /// </summary>
        public bool Equals(FeedSelectModeViewModel other)
        {
            return this.DisplayText.Equals(other.DisplayText);
        }
    }
}
