/*
 * Clears the concept context override of one output view model, or of each item in a collection of
 * them, by setting ConceptContext to an empty string. CanExecute decides a single output by its
 * own HasConceptContextOverride flag. A collection is enabled as soon as any one item has an
 * override.
 */
using System.Collections;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Command used to clear a (single) concept context override associated with a channel.
    /// </summary>
    public class ClearConceptOverrideCommand : ProfileCommandBase
    {
        public ClearConceptOverrideCommand()
        {
            Text = "Clear concept override";    
        }

        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter))
            {
                if (parameter is OutputViewModel)
                {
                    return (parameter as OutputViewModel).HasConceptContextOverride;
                }
                if (parameter is ICollection)
                {
                    // The loop returns on the first item that has an override. An empty
                    // collection, or one with no overrides, falls through to false.
                    foreach (var item in parameter as ICollection)
                    {
                        if ((item as OutputViewModel).HasConceptContextOverride)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            var channel = parameter as OutputViewModel;
            if (channel != null)
            {
                channel.ConceptContext = string.Empty;
            }
            else
            {
                var channels = parameter as ICollection;
                if (channels != null)
                {
                    // Every item is cleared, including items that had no override, because
                    // execution does not recheck the flag.
                    foreach (var channelObject in channels)
                    {
                        channel = channelObject as OutputViewModel;
                        channel.ConceptContext = string.Empty;
                    }
                }
            }
        }
    }
}
