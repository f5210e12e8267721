/*
 * Loads the clip models stored under a clip list path. Load records the path, and when the path is
 * not empty it makes the connection ensure the path exists and then bind this object to it.
 * BindChildren then fills Clips with one MsbClipModel per child node. IsComplete is set from
 * outside through ICompletable.
 */
namespace Selroto.Mse.Handler.Clip.Model
{
    using System.Collections.ObjectModel;

    using Selroto.Collections;
    using Selroto.Mse.MseClient;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.XmlBindings;

    public class MsbClipsModel : NotifyPropertyChangedBase, ICompletable
    {
        private readonly ObservableCollection<MsbClipModel> clips = new ObservableCollection<MsbClipModel>();
        private bool isComplete;

        /// <summary>
        /// MsbClips uses this constructor so it can attach its handlers before calling Load, and it
        /// sees every clip added during loading.
        /// </summary>
        public MsbClipsModel()
        {
        }

        public MsbClipsModel(MseConnection connection, string clipListPath)
        {
            this.Load(connection, clipListPath);
        }

        [BindChildren]
        public ObservableCollection<MsbClipModel> Clips
        {
            get
            {
                return this.clips;
            }
        }

        public bool IsComplete
        {
            get { return this.isComplete; }
            set
            {
                // The change is raised on every assignment, even when the value is unchanged.
                this.isComplete = value;
                this.FirePropertyChanged("IsComplete");
            }
        }

        public string ClipListPath { get; private set; }

        public void Load(MseConnection connection, string clipListPath)
        {
            this.ClipListPath = clipListPath;

            // A null or empty path leaves Clips empty and skips the connection. ClipListPath is
            // still updated first.
            if (string.IsNullOrEmpty(this.ClipListPath))
            {
                return;
            }

            // The path is ensured before Load so that the binding targets an existing node.
            connection.EnsurePathExists(this.ClipListPath);
            connection.Load(this, this.ClipListPath, false);
        }
    }
}
