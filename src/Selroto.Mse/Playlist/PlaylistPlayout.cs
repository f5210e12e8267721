using System.Collections.Generic;
using System.Linq;

namespace Selroto.Mse.Playlist
{
	/// <summary>
	/// Sends playout commands for one playlist as scheduled logic calls on its MSE connection.
	/// </summary>
	public class PlaylistPlayout
	{
		private const string LogicPath = "/logic/playlist";
		private readonly Playlist playlist;

		public PlaylistPlayout( Playlist play )
		{
			playlist = play;
		}

		/// <summary>
		/// Sends a play command to command the playlist to start outputting.
		/// </summary>
		public void Start()
		{
			// Carousel playlists use start/stop commands; all other playlists switch per profile.
			var command = playlist.IsCarousel ? "/start_playlist" : "/switch_playlist_for_profile";
			Execute( LogicPath + command );
		}

		/// <summary>
		/// Stop the playlist from outputting.
		/// </summary>
		public void Stop()
		{
			var command = playlist.IsCarousel ? "/stop_playlist" : "/stop_playlist_for_profile";
			Execute( LogicPath + command );
		}

		/// <summary>
		/// Refreshes the playlist element to a timeline with 0 keys. This pauses the playlist on its current element which will
		/// not change whatever is on air.
		/// </summary>
		public void Pause()
		{
			// Only sets the exposure property; no logic command is scheduled.
			playlist.Exposure = "none";
		}

		/// <summary>
		/// Executes the given logic action.
		/// </summary>
		/// <param name="logic">The action path to execute.</param>
		private void Execute( string logic )
		{
			// By default include the playlist and profile variables in the call (when playing playlists). For logic calls trigger in the view
			// (defined in the designer) all variables provided are send to the server.
			var additionalVariables = new Dictionary<string, string>
			{
				{ "playlist", playlist.Path },
				{ "profile", playlist.CurrentProfile.Path },
				{ "playlist_to_start", playlist.Path },
				{ "description", playlist.Description },
				{ "machine", System.Environment.MachineName },
				{ "user", System.Environment.UserName },
			};

			// Extra variables registered for this exact logic path are merged in. A key such as
			// "playlist" supplied here overrides the default value.
			var variables = playlist.AdditionalContextVariableForSchedule;
			if ( variables != null && variables.ContainsKey( logic ) )
			{
				foreach ( var pair in variables[logic] )
					additionalVariables[pair.Key] = pair.Value;
			}

			playlist.MseConnection.Schedule( logic, string.Empty, additionalVariables );
		}
	}
}
