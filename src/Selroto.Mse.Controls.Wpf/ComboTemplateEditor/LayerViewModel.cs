namespace Selroto.Mse.Controls.Wpf.ComboTemplateEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// View model for a layer.
    /// </summary>
    public class LayerViewModel
    {
        /// <summary>
        /// This constructor hooks CollectionChanged, so leaves added here get the
        /// one-active-per-layer rule.
        /// </summary>
        public LayerViewModel()
        {
            this.LeafScenes = new ObservableCollection<LeafSceneViewModel>();

            this.LeafScenes.CollectionChanged += this.LeafScenesCollectionChanged;
        }

        public LayerViewModel(string name)
        {
            this.Name = name;

            this.LeafScenes = new ObservableCollection<LeafSceneViewModel>();

            this.LeafScenes.CollectionChanged += this.LeafScenesCollectionChanged;
        }

        public string Name { get; set; }

        public ObservableCollection<LeafSceneViewModel> LeafScenes { get; set; }

        /// <summary>
        /// Only Add is handled. Removed or replaced leaves stay subscribed, and a Reset leaves new
        /// items unsubscribed.
        /// </summary>
        private void LeafScenesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (LeafSceneViewModel scene in e.NewItems)
                    {
                        scene.PropertyChanged += this.LeafScenePropertyChanged;
                    }

                    break;
            }
        }

        // A technicality: Only one leaf scene from a layer can be selected. In order to enforce this, 
        // we must listen to changes to the IsActive property on all leafs and set isActive to false
        // on all of them when one selected.
        private void LeafScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var scene = (LeafSceneViewModel)sender;

            if (e.PropertyName == "IsActive")
            {
                if (scene.IsActive)
                {
                    foreach (LeafSceneViewModel leafScene in this.LeafScenes.Where(leafScene => leafScene != scene))
                    {
                        // Each of these assignments re-enters this handler with IsActive false,
                        // which only raises IsDirty for that leaf.
                        leafScene.IsActive = false;
                    }
                }

                scene.FirePropertyChanged("IsDirty");
            }
        }
    }
}
