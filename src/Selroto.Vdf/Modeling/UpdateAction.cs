using System;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Defines an action that can be performed if an update service is available.
    /// </summary>
    public sealed class UpdateAction : IDisplayable
    {
        /// <summary>
        /// Creates a new instance of the <see cref="UpdateAction"/> class. 
        /// </summary>
        /// <param name="updateService">The URI of the update service.</param>
        /// <param name="displayAttributes">Display attributes.</param>
        public UpdateAction(Uri updateService, DisplayAttributes displayAttributes)
        {
            // The checks run in parameter order, so a null service is reported before any problem
            // with the display attributes.
            if (updateService == null) { throw new ArgumentNullException("updateService", "An update service must be given"); }
            UpdateService = updateService;
            if (displayAttributes == null) { throw new ArgumentNullException("displayAttributes", "Display Attributes must be given"); }
            // An action must have a visible label. A null or empty label fails here even though
            // DisplayAttributes itself accepts one.
            if (string.IsNullOrEmpty(displayAttributes.Label)) { throw new ArgumentException("displayAttribute.Label must be given"); }
            DisplayAttributes = displayAttributes;
        }

        /// <summary>
        /// Gets the URI of the update service.
        /// </summary>
        /// <value>The URI of the update service.</value>
        public Uri UpdateService { get; private set; }

        /// <summary>
        /// Gets the display attributes.
        /// </summary>
        public DisplayAttributes DisplayAttributes { get; private set; }
    }
}
