using System;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using Selroto.Vdf.Controls.Wpf.Settings;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf
{
    public class FieldVmContext
    {
        /// <summary>
        /// Field is required; resources and settings may be null, and level defaults to the root,
        /// 0.
        /// </summary>
        public FieldVmContext(Field field, IEditorResources resources = null, int level = 0, IEditorSettings settings = null)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field", "field Argument cannot be null.");
            }

            this.Field = field;
            this.Resources = resources;
            this.Level = level;
            this.EditorSettings = settings;
        }

        public Field Field { get; private set; }

        /// <summary>
        /// Gets the level of this field in the data tree.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Gets the <see cref="IEditorResources"/> associated to this <see cref="FieldVmContext"/>.
        /// This can be null.
        /// </summary>
        public IEditorResources Resources { get; private set; }
        
        /// <summary>
        /// Gets the <see cref="IEditorSettings"/> associated to this <see cref="FieldVmContext"/>.
        /// </summary>
        public IEditorSettings EditorSettings { get; private set; }
    }
}
