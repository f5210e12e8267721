/*
 * Holds one selectable leaf template of a layer: name, state text, description and IsActive, with
 * IsDirty true while IsActive differs from OriginalIsActive. State, Description and IsActive raise
 * change notifications through Set.
 */
namespace Selroto.Mse.Controls.Wpf.ComboTemplateEditor
{
    using Selroto.Collections;

    public class LeafSceneViewModel : NotifyPropertyChangedBase
    {
        private bool isActive;

        private string description;

        private string state;

        public string Name { get; set; }

        public string State
        {
            get
            {
                return this.state;
            }

            set
            {
                this.Set(ref this.state, value, "State");
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.Set(ref this.description, value, "Description");
            }
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                this.Set(ref this.isActive, value, "IsActive");
            }
        }

        /// <summary>
        /// Raises no notification of its own; LayerViewModel fires "IsDirty" for this leaf after
        /// each IsActive change.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return !(this.OriginalIsActive == this.IsActive);
            }
        }

        /// <summary>
        /// Set without notification, by the editor before the leaf joins a layer.
        /// </summary>
        internal bool OriginalIsActive { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
