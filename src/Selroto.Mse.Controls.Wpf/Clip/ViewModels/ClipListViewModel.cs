/*
 * Exposes an MSE host name and a clip collection to a WPF view, plus a drag source that turns
 * dragged clips into playlist drag objects. The nested drag source keeps a reference to this view
 * model and reads MseHost each time a drag starts, so a host change affects every later drag. Each
 * dragged IClipInfo becomes one XML reference entry, and other items are skipped. Input that is
 * not enumerable makes the drag throw.
 */
using System.Windows;
using Selroto.Collections;
using Selroto.Mse.DragDrop;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Clip;
using Selroto.Mse.MseClient;
using Selroto.Mse.Playlist.DragDrop;
using Selroto.Utilities.DragDrop;

namespace Selroto.Mse.Controls.Wpf.Clip.ViewModels
{
    public class ClipListViewModel : NotifyPropertyChangedBase
    {
        private MsbClips clips;
        private readonly ReadonlyClipDragSource clipDragSource;
        private string mseHost;

        public ClipListViewModel(string mseHost, MsbClips clips)
        {
            this.clips = clips;
            this.mseHost = mseHost;
            // Created once and given this instance, so the drag source sees later MseHost changes
            // instead of the host passed to the constructor.
            this.clipDragSource = new ReadonlyClipDragSource(this);
        }

        public string MseHost
        {
            get { return mseHost; }
            set { mseHost = value; FirePropertyChanged("MseHost"); }
        }

        public MsbClips Clips
        {
            get { return clips; }
            set { clips = value; FirePropertyChanged("Clips"); }
        }

        public IDragSource ClipDragSource
        {
            get { return this.clipDragSource; }
        }

        private class ReadonlyClipDragSource : IDragSource
        {
            private readonly ClipListViewModel parent;

            public ReadonlyClipDragSource(ClipListViewModel parent)
            {
                this.parent = parent;
            }

            public bool IsReadOnly
            {
                // Fixed at true, and CreateDragObject copies this value onto the drag source's
                // IsReadonly flag.
                get { return true; }
            }

            public DragObject CreateDragObject(object input, DragDropOperation defaultOperation)
            {
                MseDragSource mseDragSource = new PlaylistDragSource(parent.MseHost, null);
                // The allowed operations come from AllowedDragDropOperationsForSource, so the
                // object advertises Copy and Move.
                MseDragObject dobj = new PlaylistDragObject(parent.MseHost, string.Empty, AllowedDragDropOperationsForSource());
                dobj.Source = mseDragSource;
                dobj.Source.IsReadonly = IsReadOnly;

                var inputEnumerable = input as System.Collections.IEnumerable;
                // An empty collection still returns a drag object, just one with no XML entries.
                if (input is System.Collections.IEnumerable)
                {
                    // The same dictionary instance is passed to every entry, and no attributes are
                    // added to it here.
                    var additionalAttributes = new System.Collections.Generic.Dictionary<string, string>();
                    foreach (var clipInfo in inputEnumerable)
                    {
                        var clip = clipInfo as IClipInfo;
                        if (clip != null)
                        {
                            // Clip name and path go into the XML escaped, pinned to the
                            // video_program channel.
                            var entry = new DragEntry(
                                string.Format("<ref name=\"{0}\" channel=\"video_program\">{1}</ref>",
                                                System.Security.SecurityElement.Escape(clip.ClipName),
                                                System.Security.SecurityElement.Escape(clip.Path)),
                                "reference",
                                additionalAttributes);
                            dobj.XmlEntries.Add(entry);
                        }
                    }

                    return dobj;
                }

                // Reached for any input that is not IEnumerable, including null.
                throw new System.InvalidOperationException();
            }

            public object FilterSelection(object input, DragDropOperation operation)
            {
                // The selection passes through unchanged, whatever the operation.
                return input;
            }

            public DragDropOperation AllowedDragDropOperationsForSource()
            {
                // Copy and Move are combined as flags, so either can be chosen at the drop target.
                return DragDropOperation.Copy | DragDropOperation.Move;
            }

            /// <summary>
            /// No action is taken when a drag completes, so a Move leaves this list as it is.
            /// </summary>
            public void DragDropOperationFinished(DragObject dobj, DragDropOperation operationNeeded)
            {
            }
        }
    }
}
