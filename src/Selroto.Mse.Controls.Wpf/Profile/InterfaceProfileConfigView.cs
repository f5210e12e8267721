/*
 * Pairs a profile configuration view with its view model: the view receives it through
 * SetViewModel, and the view model exposes the view.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Profile
{
    public interface IProfileConfigView
    {
        void SetViewModel(IProfileConfigViewModel vm);
    }

    public interface IProfileConfigViewModel
    {
        IProfileConfigView View { get; }
    }
}
