/*
 * Adds WPF display options to the payload editor contract: compact view, spell checking and the
 * items panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf.APISuggestion
{
    internal interface IWpfPayloadEditor : IPayloadEditor
    {
        bool UseCompactView { get; set; }
        bool SpellCheckEnabled { get; set; }
        ItemsPanelTemplate ItemsPanel { get; set; }
        /// <summary>
        /// Get-only, so providers are added or removed through the list itself.
        /// </summary>
        IList<IFieldDataTemplateProvider> FieldDataTemplateProviders { get; }
        IList GetSpellCheckCustomDictionaries();
    }
}
