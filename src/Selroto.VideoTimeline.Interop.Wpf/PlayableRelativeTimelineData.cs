using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.VideoTimeline.Controls.Wpf;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	/// <summary>
	/// A playable relative timeline between the editor and its feed form: the background media,
	/// the timeline name, mark in/out, poster frame and the secondary events with times relative
	/// to the start of the media.
	/// </summary>
	class PlayableRelativeTimelineData
	{
		public PlayableRelativeTimelineData()
		{
			Items = new List<SecondaryEventItem>();
		}

		public Uri BackgroundMediaUrl { get; set; }

		public string Name { get; set; }

		public TimeSpan MarkIn { get; set; }

		/// <summary>
		/// Zero means no mark out.
		/// </summary>
		public TimeSpan MarkOut { get; set; }

		public TimeSpan PosterFramePosition { get; set; }

		public List<SecondaryEventItem> Items { get; private set; }

		/// <summary>
		/// Takes the editor's current timeline; the background media is left for the caller.
		/// </summary>
		public static PlayableRelativeTimelineData CreateAndPopulateFrom(VideoTimelineEditorViewModel viewModel)
		{
			var data = new PlayableRelativeTimelineData
			{
				Name = viewModel.TimelineName,
				MarkIn = viewModel.MarkIn,
				MarkOut = viewModel.MarkOut,
				PosterFramePosition = viewModel.PosterFramePosition
			};
			data.Items.AddRange(viewModel.GetAllItems());
			return data;
		}

		/// <summary>
		/// Replaces the editor's timeline with this one. The changes are internal, so the host
		/// is not told the timeline changed.
		/// </summary>
		public void SetupTimelineEditor(VideoTimelineEditorViewModel viewModel)
		{
			viewModel.BeginInternalTimelineDataChanges();
			try
			{
				viewModel.RemoveAllItems();
				viewModel.TimelineName = Name;
				viewModel.MarkIn = MarkIn;
				viewModel.MarkOut = MarkOut;
				viewModel.PosterFramePosition = PosterFramePosition;
				foreach (var item in Items.ToList())
				{
					viewModel.AddItem(item);
				}
			}
			finally
			{
				viewModel.EndInternalTimelineDataChanges();
			}
		}
	}
}
