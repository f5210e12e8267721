/*
 * Builds an IClipList view over a clip list path. It creates an empty MsbClipsModel, subscribes to
 * its property and collection changes, and only then calls Load, so each model clip added while
 * loading becomes an MsbClip in Clips. Removals are matched by model equality, and a Reset clears
 * every wrapper. IsComplete mirrors the model's flag and is re-raised when it changes.
 */
namespace Selroto.Mse.Handler.Clip
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    using Selroto.Collections;
    using Selroto.Mse.Handler.Clip.Model;
    using Selroto.Mse.MseClient;

    public class MsbClips : NotifyPropertyChangedBase, IClipList
    {
        private readonly ObservableCollection<IClipInfo> clips = new ObservableCollection<IClipInfo>();

        private readonly MsbClipsModel msbClips;

        public MsbClips(MseConnection connection, string clipListPath)
        {
            // An empty model is created first so the handlers below are attached before any clip
            // arrives.
            this.msbClips = new MsbClipsModel();

            this.msbClips.PropertyChanged += this.MsbClipsPropertyChanged;
            this.msbClips.Clips.CollectionChanged += this.ClipsCollectionChanged;

            this.msbClips.Load(connection, clipListPath);
        }

        public bool IsComplete
        {
            // Reads false while no model is assigned.
            get { return this.msbClips != null && this.msbClips.IsComplete; }
        }

        public ObservableCollection<IClipInfo> Clips
        {
            get { return this.clips; }
        }

        private void MsbClipsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the completion flag is forwarded; other model property changes are dropped
            // here.
            if (e.PropertyName == "IsComplete")
            {
                this.FirePropertyChanged(e.PropertyName);
            }
        }

        private void ClipsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added model is appended as a new wrapper at the end. NewStartingIndex
                    // is ignored, so the order follows arrival.
                    foreach (var clipModel in e.NewItems)
                    {
                        this.AddClip(clipModel as MsbClipModel);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var clipModel in e.OldItems)
                    {
                        this.RemoveClip(clipModel as MsbClipModel);
                    }

                    break;
                // A Reset clears every wrapper in one step rather than removing them one by one.
                case NotifyCollectionChangedAction.Reset:
                    this.Clips.Clear();
                    break;
                // Move and Replace actions throw ArgumentOutOfRangeException.
                default:
                    throw new System.ArgumentOutOfRangeException("e", "There is no case for: " + e.Action);
            }
        }

        private void RemoveClip(MsbClipModel clip)
        {
            // Every item in Clips is cast to MsbClip, because only this class adds items. The
            // break right after Remove stops the loop before it continues over a collection that
            // has been modified.
            foreach (MsbClip msbClip in this.Clips)
            {
                // Only the first wrapper whose model equals the removed one is dropped. If none
                // matches, the list is left unchanged.
                if (msbClip.ClipModel.Equals(clip))
                {
                    this.Clips.Remove(msbClip);
                    break;
                }
            }
        }

        private void AddClip(MsbClipModel clip)
        {
            this.Clips.Add(new MsbClip(clip));
        }
    }
}
