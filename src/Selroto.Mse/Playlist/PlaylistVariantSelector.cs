using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;


namespace Selroto.Mse.Playlist
{
	/// <summary>
	/// Represents a layer of a long playlist entry.
	/// </summary>
	public class Layer : NotifyPropertyChangedBase
	{
		private readonly PlaylistEntry entry;

		/// <summary>
		/// Variants starts empty and is filled by LayerVariantSelector.BuildLayers.
		/// </summary>
		public Layer( string name, LayerVariantSelector selector, PlaylistEntry playlistEntry )
		{
			entry = playlistEntry;
			Selector = selector;
			Name = name;
			Variants = new ObservableCollection<LayerVariant>();

			if ( String.IsNullOrEmpty( Name ) )
			{
				AppLog.Warning( "A TL Layer with no name is added. This is a scene design error. The element is: " + entry.Name + ", " + entry.Description );
			}
		}

		/// <summary>
		/// This is the layer's name.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// All variants by this layer.
		/// </summary>
		public ObservableCollection<LayerVariant> Variants
		{
			get;
			private set;
		}

		/// <summary>
		/// The currently selected variant.
		/// </summary>
		public LayerVariant SelectedVariant
		{
			get
			{
				// The stored variant name wins; if it is empty or matches no variant, the first
				// variant is used, and null only when there are none.
				var selectedVariantName = entry.GetVariant( Name );

				if ( !String.IsNullOrEmpty( selectedVariantName ) )
				{
					foreach ( var variant in Variants )
					{
						if ( variant.Name.Equals( selectedVariantName ) )
						{
							return variant;
						}
					}
				}
				if( Variants.Count > 0 ) return Variants[0];
				return null;
			}

			set
			{
				// Null assignments are ignored, so a selection cannot be cleared through this
				// setter.
				if ( value != null )
				{
					entry.SetVariant( Name, value.Name );
				}
			}
		}

		internal LayerVariantSelector Selector
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// Represents a selectable variant of a <see cref="Layer"/>.
	/// </summary>
	public class LayerVariant : IEquatable<LayerVariant>
	{
		private Layer layer;

		public LayerVariant( string variantName, Layer layer )
		{
			this.layer = layer;
			Name = variantName;
		}

		/// <summary>
		/// The variant's name.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		bool IEquatable<LayerVariant>.Equals( LayerVariant other )
		{
			// Compares by name only; a null other throws.
			return other.Name != null && Name == other.Name;
		}

		public override string ToString()
		{
			// Shows the whole entry's layer=variant list rather than this variant's own name.
			return layer.Selector.LayerVariants; 
		}
	}

	/// <summary>
	/// Provides the possible steering combinations that are available.
	/// </summary>
	public class LayerVariantSelector : NotifyPropertyChangedBase
	{
		private readonly PlaylistEntry entry;
		private Layer selectedLayer;

		public LayerVariantSelector( PlaylistEntry entry )
		{
			this.entry = entry;

			Layers = new ObservableCollection<Layer>();

			BuildLayers();
		}

		/// <summary>
		/// All available layers.
		/// </summary>
		public ObservableCollection<Layer> Layers
		{
			get;
			private set;
		}

		public Layer SelectedLayer
		{
			get
			{
				// Selects the first layer lazily, without raising a change notification.
				if ( selectedLayer == null && Layers.Count > 0 )
				{
					selectedLayer = Layers[0];
				}

				return selectedLayer;
			}

			set
			{
				Set( ref selectedLayer, value, "SelectedLayer" );
			}
		}

		/// <summary>
		/// If true there are multiple layers in the background scene.
		/// </summary>
		public bool HasMultiLayer
		{
			get
			{
				return Layers.Count > 1;
			}
		}

		/// <summary>
		/// A comma separated list of layer=variant
		/// </summary>
		public string LayerVariants
		{
			get
			{
				var list = new List<string>();
				foreach ( var layer in entry.DefaultVariables )
				{
					// Only default variables whose key is one of the entry's layers are listed,
					// e.g. "L1=a, L2=b".
					if ( entry.Layers.Contains( layer.Key ) )
					{
						list.Add( layer.Key + "=" + layer.Value );
					}
				}
				return list.CommaText();
			}
		}

		/// <summary>
		/// If false the scene has no background.
		/// </summary>
		public bool HasLayerVariants
		{
			get
			{
				return !String.IsNullOrEmpty( LayerVariants );
			}
		}

		private void BuildLayers()
		{
			//We have to rebuild the dropdowns on each startup because we don't write down the enumeration of available stuff.
			foreach ( var layer in entry.Layers )
			{
				//Layer
				var viewLayer = new Layer( layer, this, entry );

				foreach ( var variant in entry.GetVariants( layer ) )
				{
					//LayerVariant
					var viewLayerVariant = new LayerVariant( variant, viewLayer );

					viewLayer.Variants.Add( viewLayerVariant );
				}

				// Layers with no variants are left out, so Layers can be shorter than
				// entry.Layers.
				if ( viewLayer.Variants.Count > 0 )
				{
					Layers.Add( viewLayer );
				}
			}
		}
	}
}
