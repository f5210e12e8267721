/*
 * Declares a channel status view model contract that holds the active profile and whether the
 * profile chooser is shown, plus a read-only handler description.
 */
using System;
using Selroto.Collections;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    public interface IChannelStatusViewModel
    {
        ProfileViewModel ActiveProfile { get; set; }
        bool ShowProfileChooser { get; set; }
    }

    /// <summary>
    /// Name, status, type and connection state can only be read.
    /// </summary>
    public interface IHandler
    {
        string DisplayName { get; }
        HandlerStatus Status { get; }

        string Type { get; }
        bool Connected { get; }
    }
}
