/*
 * Shows a time-code monitor window connected to the host given as the first command-line argument,
 * or localhost if none is given. Its layout, scale, chosen profile and hidden outputs are kept in
 * a TcMonitorSettings object, which must be assigned to Settings before events arrive. Init builds
 * the view model and hooks its events, and UnInitVm unhooks them. A change of an output's
 * ActiveOutputChannelStatus rebuilds the view model through Init, keeping the connection and the
 * selected profile. Removed outputs are recorded as hidden, and closing the window saves its
 * state.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selroto.Mse;
using Selroto.Mse.Controls.Wpf.TimeCodeUserControl;
using Selroto.Mse.MseClient;
using Selroto.Mse.Profile;

namespace TCMonitor
{

    public partial class MainWindow : Window
    {
        private readonly string host = "localhost";
        private readonly string profile;
        /// <summary>
        /// Set only while ProfilesListCollectionChanged selects a profile itself, so
        /// ViewModelPropertyChanged does not write that selection back to Settings.
        /// </summary>
        private bool internalEvent;
        private TimeCodeUserControlViewModel vm;

        public MainWindow() {
            InitializeComponent();
            // Element 0 of GetCommandLineArgs is the program itself, so element 1 is the host and
            // element 2 an optional profile name; for example, "TCMonitor.exe srv1 news" gives
            // host srv1 and profile news.
            if (Environment.GetCommandLineArgs().Length > 1) {
                host = Environment.GetCommandLineArgs()[1];
            }
            if (Environment.GetCommandLineArgs().Length > 2) {
                profile = Environment.GetCommandLineArgs()[2];
            }
            Title = "TimeCode Monitor [mseq: " + host +", status: Connecting]";
            Init();
           KeyDown += MainWindowKeyDown;
        }

        public TcMonitorSettings Settings { get; set; }

        public double Scale
        {
            set
            {
                // Values outside the slider's range are dropped, and the slider keeps its current
                // value.
                if (value >= uiScaleSlider.Minimum && value <= uiScaleSlider.Maximum)
                {
                    uiScaleSlider.Value = value;
                }
            }
        }

        /// <summary>
        /// Window geometry and the slider scale are copied into Settings before saving, so the next
        /// start can restore them.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            Settings.WindowStyle = WindowStyle;
            Settings.WindowState = WindowState;
            Settings.WindowLeft = Left;
            Settings.WindowTop = Top;
            Settings.WindowWidth = Width;
            Settings.WindowHeight = Height;
            Settings.Scale = uiScaleSlider.Value;
            Settings.Save();
            base.OnClosing(e);
        }

        private void MainWindowKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.F11) {
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
            }
            if (e.Key == Key.Escape) {
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = WindowState.Normal;
            }
        }

        private void Init() {
            // Detaching first stops the old view model from calling these handlers after it has
            // been replaced.
            UnInitVm();
            if (vm == null) {
                vm = new TimeCodeUserControlViewModel(host);
            }
            else {
                // On a rebuild the existing connection is reused and the selected profile carried
                // over, so only the view model's own state is reset.
                var profile = vm.SelectedProfile;
                var mse = vm.Mse;
                vm = new TimeCodeUserControlViewModel(mse);
                vm.SelectedProfile = profile;
            }
            // Hooked for the rebuilt view model too, since UnInitVm removed the handler.
            vm.Mse.ConnectionChanged += MseConnectionChanged;
            vm.Outputs.CollectionChanged += OutputsCollectionChanged;
            vm.ShouldBeVisible = ShouldBeVisible;
            vm.ShowAll += ViewModelShowAll;
            // We'll want to know whenever the profile list is updatad
            // since this might mean that the selected profile contents changes
            vm.Profiles.ProfilesList.CollectionChanged += ProfilesListCollectionChanged;
            vm.PropertyChanged += ViewModelPropertyChanged;
            DataContext = vm;
        }

        private void MseConnectionChanged(object sender, ConnectionStateChangedEventArgs e) {
            Title = "TimeCode Monitor [mseq: " + host + ", status: " + e.State + "]";
        }

        private void UnInitVm() {
            if (vm == null) {
                return;
            }
            vm.Mse.ConnectionChanged -= MseConnectionChanged;
            vm.Outputs.CollectionChanged -= OutputsCollectionChanged;
            vm.ShouldBeVisible = null;
            vm.ShowAll -= ViewModelShowAll;
            vm.Profiles.ProfilesList.CollectionChanged -= ProfilesListCollectionChanged;
            vm.PropertyChanged -= ViewModelPropertyChanged;
            DataContext = null;
        }

        private void OutputsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Remove:
                    // Only removals are recorded, keyed under the currently selected profile; adds
                    // and other actions leave Settings unchanged.
                    Settings.HideOutputs(vm.SelectedProfile.Name, e.OldItems.Cast<Output>());
                    break;
            }
        }

        private void ViewModelShowAll() {
            if (vm.SelectedProfile == null) {
                MessageBox.Show("Please select a profile.", "Show All");
                return;
            }
            Settings.ShowAll(vm.SelectedProfile.Name);
        }

        private bool ShouldBeVisible(Output output) {
            var visible = !Settings.IsHidden(vm.SelectedProfile.Name, output);
            // Removing before adding keeps one subscription per output however often visibility is
            // asked, and hidden outputs are left unsubscribed.
            output.PropertyChanged -= ChannelPropertyChanged;
            if (visible) output.PropertyChanged += ChannelPropertyChanged;
            return visible;
        }

        private void ChannelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ActiveOutputChannelStatus") Init();
        }

        private void ProfilesListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action != NotifyCollectionChangedAction.Add) return;

            // A profile named on the command line wins over the saved one, and only the first
            // added item is compared; with profile news, selection waits until a Profile named
            // news is added.
            var profileName = string.IsNullOrEmpty(profile) ? Settings.ProfileName : profile;
            if (string.IsNullOrEmpty(profileName) || profileName != ((Profile) e.NewItems[0]).Name) return;

            internalEvent = true;
            vm.SelectedProfile = (Profile) e.NewItems[0];
            internalEvent = false;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (internalEvent) return;
            // Only user-driven changes to a non-null SelectedProfile are persisted.
            if (e.PropertyName != "SelectedProfile" || vm.SelectedProfile == null) return;
            Settings.ProfileName = vm.SelectedProfile.Name;
        }
    }
}
