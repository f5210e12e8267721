using System;
using System.Windows.Input;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// Raised before the player runs a media command; a handler cancels it by clearing CanExecute.
    /// </summary>
    public class BeforeCommandExecutedEventArgs : EventArgs
    {
        private readonly ICommand command;

        public BeforeCommandExecutedEventArgs(ICommand command)
        {
            this.command = command;
            CanExecute = true;
        }

        public ICommand Command
        {
            get { return command; }
        }

        public bool CanExecute { get; set; }
    }
}
