/*
 * Connects a field-editing view model to a COM caller through MSE's guest module API. LoadAsync
 * reads the model XML under the template path, picks the named field definition and builds a
 * FieldLinkerViewModel seeded from FeedHistory, so SetSettingsRootPath must run first to create
 * that history. The view model's IsDirty dependency property is mirrored into this object's
 * IsDirty, which raises PropertyChanged and queues a notification to Callback on the dispatcher.
 * Save re-reads the model, merges the saved field definition, writes the XML back and records the
 * feed, blocking while the dispatcher keeps pumping.
 */
namespace Selroto.FieldLinker.Interop.Wpf
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Selroto.Interop.Wpf;
    using Selroto.Mse;
    using Selroto.Mse.Interop.Wpf;
    using Selroto.Mse.MseClient.Model;
    using Selroto.Mse.ShowStructure;
    using Selroto.Utilities;
    using Selroto.Utilities.Logging;
    using Selroto.Vdf.Controls.Wpf.ModelEditor;
    using Selroto.Vdf.Modeling;

    /// <summary>
    /// Implements the Field Linker COM interface logic using MSE's guest module API.
    /// </summary>
    public class FieldLinkerGuestModuleLogic : MseGuestModuleBase, IFieldLinkerGuestModuleLogic, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// COM callback object; the Callback setter releases the previous instance when it is
        /// replaced.
        /// </summary>
        private IFieldLinkerCallback callback;
        private string fieldName;
        private bool isDirty;
        private string modelPath;
        private FieldLinkerViewModel viewModel;
        #endregion Fields

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        public FieldLinkerViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }

            internal set
            {
                // The handler is removed from the old view model before the swap, so a replaced
                // view model can no longer change IsDirty.
                var descriptor = DependencyPropertyDescriptor.FromProperty(FieldLinkerViewModel.IsDirtyProperty, typeof(FieldLinkerViewModel));
                if (this.viewModel != null)
                {
                    descriptor.RemoveValueChanged(this.viewModel, this.ViewModelIsDirtyChanged);
                }

                this.viewModel = value;
                if (this.viewModel != null)
                {
                    descriptor.AddValueChanged(this.viewModel, this.ViewModelIsDirtyChanged);
                }

                this.OnPropertyChanged("ViewModel");
            }
        }

        public IFieldLinkerCallback Callback
        {
            get
            {
                return this.callback;
            }

            set
            {
                // Releases the old runtime callable wrapper only when a different object, or null,
                // replaces it; reassigning the same instance keeps it alive.
                if (this.callback != null && this.callback != value && Marshal.IsComObject(this.callback))
                {
                    Marshal.ReleaseComObject(this.callback);
                }

                this.callback = value;
            }
        }

        public bool IsEnabled { get; set; }

        public bool IsDirty
        {
            get
            {
                return this.isDirty;
            }

            set
            {
                try
                {
                    // Returning early on an unchanged value avoids repeated PropertyChanged events
                    // and callback notifications.
                    if (this.isDirty == value)
                    {
                        return;
                    }

                    this.isDirty = value;
                    this.OnPropertyChanged("IsDirty");
                    if (this.Callback != null)
                    {
                        // BeginInvoke queues the call, so the setter returns before the COM
                        // callback runs; the new value is passed in, but Callback itself is read
                        // when the queued delegate runs.
                        this.Dispatcher.BeginInvoke(new Action<bool>(b => this.Callback.IsDirtyChanged(b)), value);
                    }
                }
                catch (Exception ex)
                {
                    this.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Stays null until SetSettingsRootPath creates it.
        /// </summary>
        internal FieldLinkerFeedHistory FeedHistory { get; set; }

        #endregion Properties

        #region Public methods

        public void LoadAsync(string templatePath, string fieldName)
        {
            try
            {
                // Clearing first detaches the IsDirty handler from any previous view model, and
                // Save returns false until the new model has been resolved.
                this.ViewModel = null;
                this.fieldName = fieldName;
                // For example, a template path of "/a/b" gives "/a/b/model_xml".
                this.modelPath = templatePath + "/model_xml";
                // With ExecuteSynchronously the continuation runs on whichever thread completes
                // the task, which is the thread that invokes the GetXmlAt callback.
                this.ResolveModelAsync(this.modelPath)
                    .ContinueWith(
                        t =>
                            this.GotMasterTemplateModel(t.Result),
                        TaskContinuationOptions.ExecuteSynchronously);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public bool Save()
        {
            try
            {
                if (this.ViewModel != null)
                {
                    // ArgumentException and UriFormatException thrown here are logged as info
                    // below, and Save then returns false.
                    var newFieldDef = this.ViewModel.Save();
                    // The model is fetched again rather than reused from load; WaitWithPumping
                    // blocks until the XML is written and the feed recorded, so true is returned
                    // only after that.
                    WaitWithPumping(this.ResolveModelAsync(this.modelPath)
                         .ContinueWith(t =>
                             {
                                 var updatedXml = MasterTemplate.GetNodeXmlFromModel(t.Result.AddOrReplace(newFieldDef));
                                 this.Mse.ReplaceWithXml(this.modelPath, updatedXml);
                                 this.AddNewFeedUri(newFieldDef);
                             },
                             TaskContinuationOptions.ExecuteSynchronously));
                    return true;
                }
            }
            catch (ArgumentException argEx)
            {
                // Appends the likely cause to the exception message before logging it.
                AppLog.Info(argEx.Message + " (The selected mode is link but no link relation is specified.)");
            }
            catch (UriFormatException uriFormEx)
            {
                AppLog.Info(uriFormEx.Message);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }

            // Reached when no view model is loaded or when an exception was caught.
            return false;
        }

        public void SetSettingsRootPath(string path)
        {
            try
            {
                // Each call replaces FeedHistory with a new instance bound to Mse.
                this.FeedHistory = new FieldLinkerFeedHistory(this.Mse, 10);
                this.FeedHistory.SetSettingsRootPath(path);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
        #endregion Public methods

        /// <summary>
        /// Traces the exception on the dispatcher thread and rethrows it inside the invoked
        /// delegate.
        /// </summary>
        internal void HandleException(Exception exception)
        {
            this.Dispatcher.Invoke(new Action(
                () =>
                {
                    Trace.TraceError(Logger.ExceptionToMessage(exception));
                    throw exception;
                }));
        }

        internal void AddNewFeedUri(FieldDef newFieldDef)
        {
            // A feed is added to the history only when the current view model reports it valid.
            if (this.ViewModel.IsFeedValid)
            {
                this.FeedHistory.AddFeedFromFieldDef(newFieldDef);
            }
        }

        /// <summary>
        /// Blocks until the task finishes while running a nested dispatcher loop, so it must be
        /// called on a thread that has a dispatcher.
        /// </summary>
        private static void WaitWithPumping(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            var nestedFrame = new DispatcherFrame();
            // The continuation has no completion filter, so the nested frame ends on success,
            // fault or cancellation alike.
            task.ContinueWith(
                    _ =>
                        {
                            nestedFrame.Continue = false;
                            return false;
                        },
                    TaskContinuationOptions.ExecuteSynchronously);
            System.Windows.Threading.Dispatcher.PushFrame(nestedFrame);

            // The task is already complete here, so Wait returns at once or throws an
            // AggregateException carrying the task's failure.
            task.Wait();
        }

        private Task<Model> ResolveModelAsync(string path)
        {
            // Adapts the callback-based GetXmlAt to a Task that completes with the parsed model.
            var tcs = new TaskCompletionSource<Model>();
            this.Mse.GetXmlAt(
                path,
                (_, xml) =>
                    tcs.SetResult(MasterTemplate.GetModelFromNodeXml(this.GetStringFromUtf8ByteArraySafely(xml))));
            return tcs.Task;
        }

        private string GetStringFromUtf8ByteArraySafely(byte[] bytes)
        {
            // Null or zero-length input yields null rather than an empty string.
            return bytes != null && bytes.Length > 0 ? Encoding.UTF8.GetString(bytes) : null;
        }

        private void GotMasterTemplateModel(Model model)
        {
            try
            {
                // Matches the name with case-sensitive equality; if none matches, an error is
                // logged and ViewModel stays null.
                var fieldDef = model.FieldDefinitions.FirstOrDefault(def => def.Name == this.fieldName);
                if (fieldDef == null)
                {
                    AppLog.Error(string.Format("The field definition '{0}' was not found in the model xml. This is usually caused by the model not being in sync with the template. A re-import of the template might fix this.", this.fieldName));
                    return;
                }

                this.ViewModel = new FieldLinkerViewModel(fieldDef, null)
                                     {
                                         Feeds = this.FeedHistory.GetFeedUriStrings(),
                                         FieldDefChoiceScope = ChoiceScope.Suggest,
                                         RefreshDelay = 250
                };
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // A local copy keeps the handler from becoming null between the check and the call if
            // a subscriber detaches meanwhile.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ViewModelIsDirtyChanged(object sender, EventArgs eventArgs)
        {
            // The sender is the view model the descriptor handler was attached to in the ViewModel
            // setter.
            this.IsDirty = ((FieldLinkerViewModel)sender).IsDirty;
        }
    }
}
