using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
	/// <summary>
	/// Keeps the GUI settings of the shown playlist for this client. Settings are kept per
	/// machine in two places: for a session (the playlist path, or the configured settings path)
	/// under "&lt;session&gt;/client_settings/&lt;machine&gt;/", and as the client's defaults under
	/// "&lt;default path&gt;/client_settings/&lt;machine&gt;/". A session without settings of its
	/// own takes the defaults, or the overridden defaults when no defaults were stored.
	/// </summary>
	public class GUISettingsManager : NotifyPropertyChangedBase, IDisposable
	{
		/// <summary>
		/// Where the defaults are kept when no other default path is given.
		/// </summary>
		public const string DefaultSettingsPath = "/config/playlists";

		private readonly MseConnection mse;
		private readonly string defaultSettingsPath;
		private GUISettings defaultSettings;
		private GUISettings currentSettings;
		private string sessionPath;

		/// <summary>
		/// Occurs when the session takes the default settings.
		/// </summary>
		public event EventHandler GuiSettingsDoUseDefault;

		/// <summary>
		/// Occurs when the settings of the session were stored as the defaults.
		/// </summary>
		public event EventHandler GuiSettingsStoredAsDefault;

		/// <param name="mse">The connection the settings are kept on.</param>
		/// <param name="defaultPath">Where the defaults are kept; null or empty for <see cref="DefaultSettingsPath"/>.</param>
		public GUISettingsManager(MseConnection mse, string defaultPath)
		{
			this.mse = mse;
			defaultSettingsPath = ClientSettingsPath(string.IsNullOrEmpty(defaultPath) ? DefaultSettingsPath : defaultPath);
			defaultSettings = new GUISettings();
			defaultSettings.EnsureSettingsPath(mse, defaultSettingsPath);
			mse.Load(defaultSettings, defaultSettingsPath, true);
		}

		/// <summary>
		/// The settings of the session; null before the first session.
		/// </summary>
		public GUISettings CurrentGUISettings
		{
			get { return currentSettings; }
		}

		/// <summary>
		/// The settings used in place of defaults that were never stored.
		/// </summary>
		public GUISettings OverriddenDefaults { get; set; }

		/// <summary>
		/// Whether a session without settings of its own allows sorting.
		/// </summary>
		public bool PreferEnableSorting { get; set; }

		/// <summary>
		/// The description of the default filter of this client for the session.
		/// </summary>
		public string DefaultFilterForHost
		{
			get { return currentSettings == null ? string.Empty : currentSettings.DefaultFilter; }
			set
			{
				if (currentSettings == null || currentSettings.DefaultFilter == (value ?? string.Empty))
				{
					return;
				}
				currentSettings.DefaultFilter = value;
				FirePropertyChanged("DefaultFilterForHost");
			}
		}

		/// <summary>
		/// Starts a session: loads the settings kept for <paramref name="path"/> and makes them
		/// the current ones.
		/// </summary>
		public void InitializeSession(string path)
		{
			if (string.IsNullOrEmpty(path) || path == sessionPath)
			{
				return;
			}
			sessionPath = path;
			DetachCurrent();

			var settingsPath = ClientSettingsPath(path);
			var settings = new GUISettings();
			settings.EnsureSettingsPath(mse, settingsPath);
			currentSettings = settings;
			settings.PropertyChanged += CurrentSettingsPropertyChanged;
			mse.Load(settings, settingsPath, true);

			// A session that never stored settings takes the defaults once both are loaded.
			Task.Factory.ContinueWhenAll(
				new[] { CompletionTrigger.CreateFor(settings).CompletionTask, CompletionTrigger.CreateFor(defaultSettings).CompletionTask },
				_ =>
				{
					if (settings == currentSettings && !settings.Stored)
					{
						ApplyDefaults(settings);
					}
				},
				TaskContinuationOptions.ExecuteSynchronously);
			FirePropertyChanged("CurrentGUISettings");
			FirePropertyChanged("DefaultFilterForHost");
		}

		/// <summary>
		/// Shows or hides the column with this header in the session.
		/// </summary>
		public void ShowColumn(string header, bool visible)
		{
			if (currentSettings == null)
			{
				return;
			}
			currentSettings.SetColumnVisible(header, visible);
			currentSettings.Stored = true;
		}

		/// <summary>
		/// Records the sorting chosen in the session.
		/// </summary>
		public void SetSorting(string sortBy, SortOrder sortOrder)
		{
			if (currentSettings == null)
			{
				return;
			}
			currentSettings.SortBy = sortBy;
			currentSettings.SortOrder = sortOrder;
			currentSettings.Stored = true;
		}

		public void Dispose()
		{
			DetachCurrent();
			currentSettings = null;
			sessionPath = null;
		}

		private void ApplyDefaults(GUISettings settings)
		{
			if (defaultSettings.Stored || OverriddenDefaults == null)
			{
				settings.CopySettings(defaultSettings);
			}
			else
			{
				settings.CopySettings(OverriddenDefaults);
			}
			if (!defaultSettings.Stored)
			{
				settings.IsSortable = PreferEnableSorting;
			}
			var handler = GuiSettingsDoUseDefault;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void CurrentSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DefaultFilter")
			{
				FirePropertyChanged("DefaultFilterForHost");
			}
			else if (e.PropertyName != "Stored")
			{
				FirePropertyChanged("CurrentGUISettings");
			}
		}

		private void DetachCurrent()
		{
			if (currentSettings != null)
			{
				currentSettings.PropertyChanged -= CurrentSettingsPropertyChanged;
			}
		}

		private static string ClientSettingsPath(string path)
		{
			return path.TrimEnd('/') + "/client_settings/" + Environment.MachineName + "/";
		}
	}
}
