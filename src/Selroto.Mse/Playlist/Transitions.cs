/*
 * Holds the list of transition effects bound from the MSE path /config/transitions/effects and can
 * rebuild that list from a syndication feed. The constructor requests the bound data at once.
 * WriteTransitionsToVdom makes sure the path exists, then replaces the in-memory list with one
 * Transition for each feed item that carries XML content.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Playlist
{
	/// <summary>
	/// Represents the list of transitions.
	/// </summary>
	public class Transitions : NotifyPropertyChangedBase, ICompletable
	{
		// ## Constants
		private const string TransitionsPath = "/config/transitions/effects";

		// ## Fields
		private readonly MseConnection mse;
		private bool isComplete;

		// ## Construction
		public Transitions(MseConnection mseConnection)
		{
			mse = mseConnection;
			TransitionsList = new ObservableCollection<Transition>();
			mse.Load(this, TransitionsPath, false);
		}

		// ## Properties
		[BindChildren]
		public ObservableCollection<Transition> TransitionsList { get; private set; }

		#region ICompletable Members

		public bool IsComplete
		{
			get { return isComplete; }
			set
			{
				Set(ref isComplete, value, () => IsComplete);
			}
		}

		#endregion

		public void WriteTransitionsToVdom(string transitionsFeed)
		{
			mse.EnsurePathExists(TransitionsPath);
			// The list is cleared before parsing, so a feed that fails to load leaves it empty.
			TransitionsList.Clear();
			var reader = new StringReader(transitionsFeed);
			SyndicationFeed feed = SyndicationFeed.Load(XmlReader.Create(reader));
			if (feed == null) { throw new NullReferenceException("This feed is becomes null for some reason: " + transitionsFeed);}

			foreach (var item in feed.Items)
			{
				var newTransition = new Transition();
                // Name is the title in lower case with spaces turned into underscores, then
                // XML-escaped: "Cross Fade" becomes "cross_fade".
                newTransition.Name = System.Security.SecurityElement.Escape(item.Title.Text.ToLowerInvariant().Replace(" ", "_"));
				newTransition.Description = item.Title.Text;
				newTransition.AtomId = item.Id;
				// Only the first category becomes the effect, and items without categories leave
				// Effect unset.
				if (item.Categories.Count > 0) { newTransition.Effect = item.Categories[0].Name; }
				var xmlContent = item.Content as XmlSyndicationContent;
				// Items whose content is not XML are skipped, so the list can hold fewer
				// transitions than the feed has items.
				if (xmlContent != null)
				{
					newTransition.PayloadXml = xmlContent.ReadContent<XElement>().ToString();
					TransitionsList.Add(newTransition);
				}
			}
		}
	}
}
