/*
 * Wraps a CarouselStateModel as a read-only view: each property reads straight from the model, and
 * the model's change notifications are re-raised with this object as sender, so bindings on the
 * wrapper refresh when the model changes.
 */
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.Profile.Model;

namespace Selroto.Mse.Profile
{
    public class CarouselState : INotifyPropertyChanged, IViewModel<CarouselStateModel>
    {
        private readonly CarouselStateModel model;

        public event PropertyChangedEventHandler PropertyChanged;

        public CarouselState(CarouselStateModel model)
        {
            this.model = model;
            // Without this subscription the wrapper would never notify; a null model throws here.
            this.model.PropertyChanged += ModelPropertyChanged;
        }

        public string Name { get { return model.Name; } }
        public string User { get { return model.User; } }
        public string Machine { get { return model.Machine; } }
        public string Description { get { return model.Description; } }
        public string Started { get { return model.Started; } }
        public string Current { get { return model.Current; } }
        public string PlaylistPath { get { return model.PlaylistPath; } }
        public CarouselStateModel Model { get { return model; } }

        /// <summary>
        /// Passes the model's own event args on, so property names match the wrapper's.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
