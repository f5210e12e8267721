/*
 * Loads a master-template playlist and refreshes the models of its templates on request, either at
 * once or deferred. A refresh is deferred until the template appears in the list and is complete,
 * or until an awaited scene info is added to it. It also opens or drives the combo template editor
 * and remembers the dialog's geometry between openings. LoadMasterTemplates must run before the
 * refresh methods, which throw while the list is null. It also needs a connection from SetMseHost,
 * because it builds the playlist on Mse. Deferred work is kept in two instance collections that
 * the event handlers below consume.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Selroto.Mse.Controls.Wpf.ComboTemplateEditor;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Model;
using Selroto.Utilities.Logging;


namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("861B16C3-B533-4415-B184-6B96F59ED1F6")]
    public class MasterTemplateGuestModule : MseGuestModuleBase, IMasterTemplate
    {
        /// <summary>
        /// Replaced by each LoadMasterTemplates call; null until the first call.
        /// </summary>
        private Playlist.Playlist masterTemplates;
        /// <summary>
        /// For each template, the scene info names still awaited; a template's entry is removed
        /// once its list becomes empty.
        /// </summary>
        private readonly Dictionary<PlaylistMasterTemplate, List<string>> waitingSceneInfos = new Dictionary<PlaylistMasterTemplate, List<string>>();
        /// <summary>
        /// Names of templates whose refresh was requested before they existed in the list; each Add
        /// event for a matching template removes one occurrence.
        /// </summary>
        private readonly List<string> waitingMasterTemplatesForRefresh = new List<string>();
        /// <summary>
        /// Last size and position of the combo editor; Width stays 0 until the first dialog closes,
        /// which marks it as never opened.
        /// </summary>
        private Rect rect;

        /// <summary>
        /// Finds the template by exact name and refreshes it now. If it is missing, the name is
        /// queued when waitForMasterTemplate is true; otherwise InvalidOperationException is
        /// thrown.
        /// </summary>
        public void RefreshModel(string name, bool waitForMasterTemplate)
        {
            try
            {
                if (masterTemplates == null)
                    throw new NullReferenceException("The masterTemplates list is not loaded yet.");

                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name", "Cannot refresh a master template with no name.");

                // The first element with a matching name counts; an element that is not a
                // PlaylistMasterTemplate yields null and is treated as not found.
                var masterTemplate = masterTemplates.Elements.FirstOrDefault(e => e.Name == name) as PlaylistMasterTemplate;
                if (masterTemplate == null)
                {
                    if (waitForMasterTemplate)
                        RefreshModelWhenAvailable(name);
                    else
                        throw new InvalidOperationException("Cannot refresh model of master template: " + name + ". Cannot find it.");
                }
                else
                    masterTemplate.RefreshModel();
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Records that the template's model must be refreshed once the named scene info is added,
        /// and subscribes to its SceneInfoAdded event. Unlike RefreshModel, a missing template
        /// always throws instead of waiting.
        /// </summary>
        public void RefreshModelWhenSceneInfoIsChanged(string name, string sceneInfoName)
        {
            try
            {
                if (masterTemplates == null)
                    throw new NullReferenceException("The masterTemplates list is not loaded yet.");

                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name", "Cannot refresh a master template with no name.");

                if (string.IsNullOrEmpty(sceneInfoName))
                    throw new ArgumentNullException("sceneInfoName", "The sceneinfo to refresh must have a name.");

                var masterTemplate = masterTemplates.Elements.FirstOrDefault(e => e.Name == name) as PlaylistMasterTemplate;
                if (masterTemplate != null)
                {
                    if (!waitingSceneInfos.ContainsKey(masterTemplate))
                        waitingSceneInfos.Add(masterTemplate, new List<string>());
                    // Several scene infos can be awaited for the same template; each one is
                    // removed from the list as it arrives.
                    waitingSceneInfos[masterTemplate].Add(sceneInfoName);
                    masterTemplate.SceneInfoAdded += MasterTemplate_SceneInfoAdded;
                }
                else
                    throw new InvalidOperationException("Cannot refresh model of master template: " + name);
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Detaching from the old list first stops its collection events from still reaching
        /// MasterTemplatesChanged after it is replaced.
        /// </summary>
        public void LoadMasterTemplates(string path)
        {
            try
            {
                if (masterTemplates != null)
                    masterTemplates.Elements.CollectionChanged -= MasterTemplatesChanged;
                masterTemplates = new Playlist.Playlist(Mse, path, true);
                masterTemplates.Elements.CollectionChanged += MasterTemplatesChanged;
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Shows the editor modally for the selected template names. Changes are saved only when
        /// the dialog returns true, but the window geometry is stored whatever the result.
        /// </summary>
        public void OpenComboTemplateEditor(IInteropList selectedTemplates)
        {
            try
            {
                var instance = new ComboTemplateEditor();
                var model = new ComboTemplateEditorViewModel();
                model.InitializeEditor(masterTemplates, ((InteropList)selectedTemplates).InternalList);
                instance.DataContext = model;

                // restore the last size and position of the form if it has been used before
                if (rect.Width > 0)
                {
                    instance.Width = rect.Width;
                    instance.Height = rect.Height;
                    instance.Left = rect.X;
                    instance.Top = rect.Y;
                }

                var result = instance.ShowDialog();
                // ShowDialog returns bool?; null is treated like false, so nothing is saved.
                if (result ?? false)
                    model.Save();

                // Read back after the dialog closes so that the next opening reuses it through the
                // Width > 0 check above.
                rect.Width = instance.Width;
                rect.Height = instance.Height;
                rect.Y = instance.Top;
                rect.X = instance.Left;
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Creates a combo template without showing a dialog: it checks the same conditions as
        /// CanOpenComboTemplateEditor and saves under the given name with an empty description. A
        /// refusal is only logged, not thrown.
        /// </summary>
        public void CreateComboTemplate(string name, IInteropList selectedTemplates)
        {
            try
            {
                var model = new ComboTemplateEditorViewModel();
                var result = CanOpenComboTemplateEditor(selectedTemplates);
                // An empty or null reason string means the selection is acceptable.
                if (string.IsNullOrEmpty(result))
                {
                    model.InitializeEditor(masterTemplates,((InteropList)selectedTemplates).InternalList);
                    model.MasterTemplateName = name;
                    model.MasterTemplateDescription = string.Empty;
                    model.Save();
                }
                else
                    AppLog.Error("Cannot create master template " + name + ". Reason: " + result);
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Returns the reason the editor cannot be opened, or an empty/null string when it can; an
        /// IInteropList that is not an InteropList throws InvalidCastException on the cast.
        /// </summary>
        public string CanOpenComboTemplateEditor(IInteropList selectedTemplates)
        {
            try
            {
                return ComboTemplateEditorViewModel.CanOpenEditor(((InteropList)selectedTemplates).InternalList, masterTemplates);
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// This module has no UI of its own, so any request for its visual throws.
        /// </summary>
        protected override Visual CreateVisual()
        {
            throw new NotImplementedException("The MasterTemplateGuestModule does not contain a visual control.");
        }

        /// <summary>
        /// Waits for a template to become complete. The handler is removed before refreshing, so
        /// each template is refreshed once; being static, it can be detached from any template
        /// without an instance.
        /// </summary>
        private static void MasterTemplatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var masterTemplate = sender as PlaylistMasterTemplate;
            if (e.PropertyName == "IsComplete" && masterTemplate != null)
            {
                masterTemplate.PropertyChanged -= MasterTemplatePropertyChanged;
                masterTemplate.RefreshModel();
            }
        }

        private void RefreshModelWhenAvailable(string name)
        {
            waitingMasterTemplatesForRefresh.Add(name);
        }

        /// <summary>
        /// Consumes waitingMasterTemplatesForRefresh as the loaded list changes. Added templates
        /// that were waited for are refreshed now if complete, or else when IsComplete changes.
        /// Removed templates stop being waited for. A Reset drops every pending name.
        /// </summary>
        private void MasterTemplatesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems.OfType<PlaylistMasterTemplate>().Select(item => item))
                    {
                        if (waitingMasterTemplatesForRefresh.Contains(item.Name))
                        {
                            waitingMasterTemplatesForRefresh.Remove(item.Name);
                            // An incomplete template cannot be refreshed yet, so the refresh moves
                            // to MasterTemplatePropertyChanged.
                            if (item.IsComplete)
                                item.RefreshModel();
                            else
                                item.PropertyChanged += MasterTemplatePropertyChanged;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems.OfType<PlaylistMasterTemplate>().Select(item => item))
                    {
                        if (waitingMasterTemplatesForRefresh.Contains(item.Name))
                        {
                            waitingMasterTemplatesForRefresh.Remove(item.Name);
                            // Detaches the completion handler in case the template was removed
                            // before it completed.
                            item.PropertyChanged -= MasterTemplatePropertyChanged;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    waitingMasterTemplatesForRefresh.Clear();
                    break;
                case NotifyCollectionChangedAction.Replace:
                // Replace and Move leave the pending names untouched.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Handles a scene info arriving in a template registered by
        /// RefreshModelWhenSceneInfoIsChanged. An unknown template is only logged. An unexpected
        /// scene name is logged but still triggers a refresh. Example: awaiting {"a","b"}, "a"
        /// arrives → {"b"} and a refresh; "b" arrives → empty, the entry is dropped and
        /// unsubscribed, and there is another refresh.
        /// </summary>
        private void MasterTemplate_SceneInfoAdded(PlaylistMasterTemplate sender, SceneInfo sceneInfo)
        {
            if (!waitingSceneInfos.ContainsKey(sender))
            {
                AppLog.Error(string.Format("Got an unexpected change of sceneinfo {0} in master template {1}.", sceneInfo.Name, sender.Name));
                return;
            }

            if (!waitingSceneInfos[sender].Contains(sceneInfo.Name))
                AppLog.Error(string.Format("Got an expected change in master template {1}, but did not expect sceneinfo {0}", sceneInfo.Name, sender.Name));

            waitingSceneInfos[sender].Remove(sceneInfo.Name);
            if (waitingSceneInfos[sender].Count == 0)
            {
                waitingSceneInfos.Remove(sender);
                sender.SceneInfoAdded -= MasterTemplate_SceneInfoAdded;
            }
            sender.RefreshModel();
        }

    }
}
