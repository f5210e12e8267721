using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.Vdf.Controls.Wpf.Choice;
using Selroto.Vdf.Controls.Wpf.Geom;
using Selroto.Vdf.Controls.Wpf.Image;
using Selroto.Vdf.Controls.Wpf.List;
using Selroto.Vdf.Controls.Wpf.Material;
using Selroto.Vdf.Controls.Wpf.TemplateViewModels;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// This picks the view model type for a field from registered rules and falls back to a plain
    /// FieldVm when none match.
    /// </summary>
    public static class FieldVmFactory
    {
        private class ViewModelRule
        {
            public FieldCriteriaDelegate Satisfies { get; set; }
            public Type Type { get; set; }
        }

        private static readonly List<ViewModelRule> Rules;

        /// <summary>
        /// Each registration goes to the front, so the last registered rule is tried first.
        /// ListFieldVm is checked before EmptyFieldVm, and ConceptVariantFieldVm before
        /// SingleChoiceVm; the order matters wherever several Check methods accept the same field.
        /// </summary>
        static FieldVmFactory()
        {
            Rules = new List<ViewModelRule>();
            Register<EmptyFieldVm>(EmptyFieldVm.Check);
            Register<ImageFieldVm>(ImageFieldVm.Check);
            Register<GeomFieldVm>(GeomFieldVm.Check);
            Register<MaterialFieldVm>(MaterialFieldVm.Check);
            Register<FeedChoiceVm>(FeedChoiceVm.Check);
            Register<SingleChoiceVm>(SingleChoiceVm.Check);
            Register<BooleanFieldVm>(BooleanFieldVm.Check);
            Register<DateFieldVm>(DateFieldVm.Check);
            Register<DateTimeFieldVm>(DateTimeFieldVm.Check);
            Register<NumericExpressionFieldVm>(NumericExpressionFieldVm.Check);
            Register<RelativeDateTimeFieldVm>(RelativeDateTimeFieldVm.Check);
            Register<ListFieldVm>(ListFieldVm.Check);
            Register<ConceptVariantFieldVm>(ConceptVariantFieldVm.Check);
        }

        /// <summary>
        /// Registers a set of rules for a view model so that fields satisfying the criteria of said rules
        /// will get the specified view model associated.
        /// </summary>
        /// <typeparam name="T">The type of the view model. This type must inherit from Selroto.Vdf.Controls.Wpf.FieldVm class.</typeparam>
        /// <param name="criteria">A delegate specifying the criteria for this view model.</param>
        public static void Register<T>(FieldCriteriaDelegate criteria)
            where T : FieldVm
        {
            // Later registrations, including those made outside this class, take precedence over
            // the built-in rules.
            Rules.Insert(0, new ViewModelRule() { Satisfies = criteria, Type = typeof(T) });
        }

         /// <summary>
        /// Creats a new instance of the FieldVm class using a Field instance.
        /// </summary>
        /// <param name="context">Field context</param>
        /// <returns><see cref="FieldVm"/></returns>
        public static FieldVm CreateFieldVm(FieldVmContext context)
        {
            return Resolve(context) ?? new FieldVm(context);
        }

        /// <summary>
        /// Returns the first FieldVm object type found given a field and context. Null if no match is found.
        /// </summary>
        private static FieldVm Resolve(FieldVmContext context)
        {
            // The query is lazy, so only the first matching type is instantiated. That type needs
            // a public constructor taking a FieldVmContext, or Activator throws.
            return Rules.Where(rule => rule.Satisfies(context.Field))
                .Select(rule => Activator.CreateInstance(rule.Type, context))
                .OfType<FieldVm>().FirstOrDefault();
        }
    }
}
