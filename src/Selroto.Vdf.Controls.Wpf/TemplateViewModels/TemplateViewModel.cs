/*
 * Creates a field view model for each field of a Payload through FieldVmFactory, keyed by field
 * name. The concept-variant field is kept apart in ConceptVariant instead. FieldValueChangeSignal
 * merges the PropertyChanged events of all of them and emits "Value" whenever any one reports a
 * Value change. Two fields with the same name make Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace Selroto.Vdf.Controls.Wpf.TemplateViewModels
{
	public class TemplateViewModel
	{
		private readonly Payload payload;
		private readonly Dictionary<string, FieldVm> fields = new Dictionary<string, FieldVm>();

		public TemplateViewModel(Modeling.Model model) : this(new Payload(model)) {}

		public TemplateViewModel(Payload payload)
		{
			this.payload = payload;
			CreateFields();
		}

		public Dictionary<string,FieldVm> Fields
		{
			get { return fields; }
		}

		public Payload Payload
		{
			get { return payload; }
		}

		public ConceptVariantFieldVm ConceptVariant { get; private set; }

		public IObservable<string> FieldValueChangeSignal { get; private set; }

		private void CreateFields()
		{
			foreach (var field in payload.Fields)
			{
				var fieldVm = FieldVmFactory.CreateFieldVm(new FieldVmContext(field, null, 0));
				if (fieldVm is ConceptVariantFieldVm)
				{
					// If several fields produce a ConceptVariantFieldVm, the last one is kept.
					ConceptVariant = (ConceptVariantFieldVm) fieldVm;
					continue;
				}
				fields.Add(field.Name, fieldVm);
			}

			IObservable<EventPattern<PropertyChangedEventArgs>> theObservableForMe =
				fields.Values.Select(fieldVm => Observable.FromEventPattern<PropertyChangedEventArgs>(fieldVm, "PropertyChanged"))
					  .Merge();
			if (ConceptVariant != null)
			{
				var observable = Observable.FromEventPattern<PropertyChangedEventArgs>(ConceptVariant, "PropertyChanged");
				theObservableForMe = theObservableForMe.Merge(observable); 
			}

			// Because of the filter, each emitted name is always "Value". FromEventPattern
			// attaches handlers only when something subscribes.
			FieldValueChangeSignal = theObservableForMe.Where(e => (e.EventArgs.PropertyName == "Value")).Select(e => e.EventArgs.PropertyName);

		}
	}
}
