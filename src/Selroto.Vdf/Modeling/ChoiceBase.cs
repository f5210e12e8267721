using System;
using System.Collections.Generic;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Represents a base class for <see cref="Choice"/> and <see cref="SubChoice"/>.
    /// </summary>
    public abstract class ChoiceBase : IDisplayable
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ChoiceBase"/> class.
        /// </summary>
        /// <param name="alternatives">The alternatives of this choice.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        protected ChoiceBase(IEnumerable<Alternative> alternatives, DisplayAttributes displayAttributes = null)
        {
            if (alternatives == null) { throw new ArgumentNullException("alternatives", "Creating a choice requires alternatives."); }
            // Copies the sequence, so later changes to the caller's collection do not affect this
            // choice.
            Alternatives = new List<Alternative>(alternatives).AsReadOnly();
            this.DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ChoiceBase"/> class.
        /// </summary>
        /// <param name="alternativeValues">Values of the alternatives of this choice.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        protected ChoiceBase(IEnumerable<string> alternativeValues, DisplayAttributes displayAttributes = null)
        {
            if (alternativeValues == null) { throw new ArgumentNullException("alternativeValues", "Creating a choice requires alternatives."); }
            List<Alternative> list = new List<Alternative>();
            foreach (var value in alternativeValues)
            {
                // Each value goes through Alternative's null check, so a null entry throws
                // ArgumentNullException here.
                list.Add(new Alternative(value));
            }
            this.Alternatives = list.AsReadOnly();
            this.DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ChoiceBase"/> class.
        /// </summary>
        /// <param name="displayAttributes">Display attributes.</param>
        protected ChoiceBase(DisplayAttributes displayAttributes)
        {
            this.DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Gets the display attributes.
        /// </summary>
        public DisplayAttributes DisplayAttributes { get; private set; }

        /// <summary>
        /// Gets the alternatives in this choice.
        /// </summary>
        /// <value>The alternatives in this choice.</value>
        public System.Collections.ObjectModel.ReadOnlyCollection<Alternative> Alternatives { get; private set; }
    }
}
