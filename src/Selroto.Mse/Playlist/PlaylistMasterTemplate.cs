using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml;
using Selroto.Collections;
using Selroto.Mse.Playlist.Model;
using Selroto.Utilities.General;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Playlist
{
	/// <summary>
	/// Represents a playlist entry that is of the continuous animation type.
	/// </summary>
	public class PlaylistMasterTemplate : PlaylistEntry
	{
		/// <summary>
		/// The underlying <see cref="PlaylistMasterTemplateModel"/> representing this <see cref="PlaylistMasterTemplate"/>.
		/// </summary>
		private readonly PlaylistMasterTemplateModel playlistMasterTemplateModel;

		/// <summary>
		/// An event that is triggered when a new scene info is available.
		/// </summary>
		public event Action<PlaylistMasterTemplate, SceneInfo> SceneInfoAdded;

		/// <summary>
		/// Subscribes to the model's property, scene-info and layer-collection events; Dispose
		/// unsubscribes the same three handlers, so any handler added here must also be removed
		/// there.
		/// </summary>
		internal PlaylistMasterTemplate( Playlist playlistVm, PlaylistGroup parent, PlaylistMasterTemplateModel entry )
			: base( playlistVm, parent, entry )
		{
			playlistMasterTemplateModel = entry;
			playlistMasterTemplateModel.PropertyChanged += ModelPropertyChanged;
			playlistMasterTemplateModel.SceneInfoAdded += ModelSceneInfoAdded;
			playlistMasterTemplateModel.Layers.CollectionChanged += LayersOnCollectionChanged;
		}

		/// <summary>
		/// The relative collection path of this playlist entry.
		/// </summary>
		public override string CollectionPath
		{
			get
			{
				return "template_collection";
			}
		}

		/// <summary>
		/// The keywords for this template as a comma separated list. I.E.: key1, key2.
		/// </summary>
		public override string Keywords
		{
			get
			{
				return playlistMasterTemplateModel.Keywords;
			}

			set
			{
				playlistMasterTemplateModel.Keywords = value;
			}
		}

		/// <summary>
		/// Whether or not this template has live update support.
		/// </summary>
		public bool HasLiveUpdateSupport
		{
			get
			{
				return playlistMasterTemplateModel.HasLiveUpdateSupport;
			}
		}

		/// <summary>
		/// The short description for the animation session.
		/// </summary>
		public override string TemplateDescription
		{
			get
			{
				return playlistMasterTemplateModel.Description;
			}

			set
			{
				playlistMasterTemplateModel.TemplateDescription = value;
			}
		}

		/// <summary>
		/// Whether or not this template has transition logic or not.
		/// </summary>
		public override bool HasTransitionLogic
		{
			get
			{
				// Only the first scene info is consulted; with no scene info yet the entry reports
				// no transition logic.
				SceneInfo sceneInfo = playlistMasterTemplateModel.GetFirstSceneInfo();
				return sceneInfo != null && sceneInfo.IsTransitionLogic;
			}
		}

		/// <summary>
		/// The scene that acts as the background scene for this playlist entry.
		/// </summary>
		public string BackgroundScene
		{
			get
			{
				SceneInfo sceneInfo = playlistMasterTemplateModel.GetFirstSceneInfo();

				if( sceneInfo != null )
				{
					return sceneInfo.BackgroundScene;
				}

				// Returns an empty string rather than null while no scene info is available.
				return string.Empty;
			}
		}

		/// <summary>
		/// If the field is there it's a combo.
		/// </summary>
		public bool IsComboTemplate
		{
			get
			{
				// A single selector is treated as a plain template; two or more make it a combo.
				return playlistMasterTemplateModel.SceneSelectors.Count > 1;
			}
		}

		/// <summary>
		/// The names of all layers that this element requires.
		/// </summary>
		public override ObservableCollection<string> Layers
		{
			get
			{
				return playlistMasterTemplateModel.Layers;
			}
		}

		/// <summary>
		/// This is the layer that this playlist element expects.
		/// </summary>
		public override string Layer
		{
			get
			{
				// Joins all required layers into one text value, so a change to Layers also
				// changes this value; LayersOnCollectionChanged raises the notification for it.
				return playlistMasterTemplateModel.Layers.CommaText();
			}
		}

		/// <summary>
		/// Whether the current layer the default layer for this playlist item.
		/// </summary>
		public override bool IsVizLayerDefault
		{
			get
			{
				// Always true because VizLayer and DefaultVizLayer both come from GetVizLayer and
				// cannot differ.
				return true;
			}
		}

		/// <summary>
		/// The template-element's layer.
		/// </summary>
		public override VizLayer VizLayer
		{
			get
			{
				return GetVizLayer();
			}
		}

		/// <summary>
		/// The template-element's default layer.
		/// </summary>
		public override VizLayer DefaultVizLayer
		{
			get
			{
				return GetVizLayer();
			}
		}

		public Selroto.Vdf.Modeling.Model VdfModel
		{
			get
			{
				// Parses the stored XML on every get, so each call returns a new model object; an
				// empty or null string yields null.
				string xml = playlistMasterTemplateModel.ModelXml;
				if (!string.IsNullOrEmpty(xml))
				{
					return VdfSerializer.ReadModel(XmlReader.Create(new System.IO.StringReader(xml)));
				}
				return null;
			}
		}

		/// <summary>
		/// The selectors that are available for this playlist entry.
		/// </summary>
		public ObservableCollection<SceneSelector> SceneSelectors
		{
			get
			{
				return playlistMasterTemplateModel.SceneSelectors;
			}
		}

		public bool IsComplete
		{
			get
			{
				return playlistMasterTemplateModel.IsComplete;
			}
		}

		/// <summary>
		/// Checks the preview check box specific to this template.
		/// </summary>
		public override bool PreviewEnabled
		{
			get
			{
				return playlistMasterTemplateModel.PreviewEnabled;
			}
		}

		internal override ObservableDictionary<string, string> DefaultVariables
		{
			get
			{
				return playlistMasterTemplateModel.DefaultAlternatives;
			}
		}

		/// <summary>
		/// Dispose entry.
		/// </summary>
		public override void Dispose()
		{
			// Unsubscribes before base.Dispose so the model no longer holds references to this
			// entry.
			playlistMasterTemplateModel.PropertyChanged -= ModelPropertyChanged;
			playlistMasterTemplateModel.SceneInfoAdded -= ModelSceneInfoAdded;
			playlistMasterTemplateModel.Layers.CollectionChanged -= LayersOnCollectionChanged;
			base.Dispose();
		}

		public override string ResolveScenePath()
		{
			// Resolves the scene path using the per-entry default alternatives as the variable
			// set.
			return playlistMasterTemplateModel.ResolveScenePath( DefaultVariables );
		}

		/// <summary>
		/// This will refresh the playlist master template model by re-reading the master template section of the show structure.
		/// The scene references in the "selector" playlist instances are not updated.
		/// </summary>
		public void RefreshModel()
		{
			playlistMasterTemplateModel.RefreshModel();
		}

		internal SceneSelector GetSceneSelectorForLayer( string layer )
		{
			return playlistMasterTemplateModel.GetSceneSelectorForLayer( layer );
		}

		internal SceneInfo GetFirstSceneInfo()
		{
			return playlistMasterTemplateModel.GetFirstSceneInfo();
		}

		internal IEnumerable<SceneInfo> GetAllSceneInfosFromFirstLayer()
		{
			return playlistMasterTemplateModel.GetAllSceneInfosFromFirstLayer();
		}

		internal override MasterTemplateModel GetMasterTemplateModel()
		{
			return playlistMasterTemplateModel;
		}

		private void ModelPropertyChanged( object sender, PropertyChangedEventArgs eventArgs )
		{
			string changedPropertyName = eventArgs.PropertyName;
			// Only a change to IsComplete is forwarded; the listed properties depend on model data
			// that is read when the model completes, so they are all re-raised together.
			if( changedPropertyName == "IsComplete" )
			{
				// Fire all property changed events that are bound to the content area related to a template.
				FirePropertyChanged( "Thumbnail" );
				FirePropertyChanged( "Description" );
				FirePropertyChanged( "TemplateDescription" );
				FirePropertyChanged( "HasTransitionLogic" );
				FirePropertyChanged( "Layer" );
				FirePropertyChanged( "VizLayer" );
				FirePropertyChanged( "IsVizLayerDefault" );
				FirePropertyChanged( "DefaultVizLayer" );
				FirePropertyChanged( "IsComplete" );
			}
		}

		private void LayersOnCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			// When the collection is changed inform PlaylistView that the collection changed.
			FirePropertyChanged( "Layer" );
		}

		private VizLayer GetVizLayer()
		{
			var sceneInfo = GetFirstSceneInfo();
			if ( sceneInfo != null )
			{
				return sceneInfo.VizLayer;
			}

			// Falls back to VizLayer.Default until a scene info exists.
			return VizLayer.Default;
		}

		/// <summary>
		/// This will fire the custom <c>SceneInfoAdded</c> event. 
		/// </summary>
		private void ModelSceneInfoAdded( SceneSelectorAlternative alternative )
		{
			// Copies the delegate to a local so an unsubscribe between the null check and the call
			// cannot cause a null invocation.
			var handler = SceneInfoAdded;

			if ( handler != null )
			{
				handler( this, alternative.SceneInfo );
			}

			// Runs whether or not anyone is subscribed to SceneInfoAdded.
			SceneInfoUpdated();
		}
	}
}
