/*
 * Wraps a master template model as a view model. Name and Path pass through read-only, and
 * Description writes back to the model. Every model property change is raised again here under the
 * same name.
 */
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.MasterTemplate
{
	public class MasterTemplate : NotifyPropertyChangedBase, IViewModel<MasterTemplateModel>
	{
		private readonly MasterTemplateModel model;

		public MasterTemplate(MasterTemplateModel masterTemplateModel)
		{
			model = masterTemplateModel;
			model.PropertyChanged += Model_PropertyChanged;
		}

		public MasterTemplateModel Model
		{
			get { return model; }
		}

		public string Name
		{
			get { return model.Name; }
		}

		public string Description
		{
			get { return model.Description; }
			set { model.Description = value; }
		}

		public string Path
		{
			get { return model.Path; }
		}

		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// This only reaches bindings when the wrapper's property names match the model's.
			FirePropertyChanged(e.PropertyName);
		}
	}
}
