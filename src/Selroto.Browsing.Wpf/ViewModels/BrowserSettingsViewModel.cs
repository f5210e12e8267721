/*
 * Browser display settings (item size, view mode, sort order and grid column layout) that raise
 * change notifications through Set and round-trip to a compact XML string with XmlSerializer.
 * LoadFromXml builds an instance from saved XML and SaveToXml writes it back. Grid columns are
 * captured from a WPF GridView with CopyGridViewSettings and restored with
 * ApplySettingsToGridView, matched by the id from GetHeaderId. ViewMode and IsViewInWrapMode are
 * kept in step with each other.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    [XmlRoot(ElementName = "browser_settings")]
    public class BrowserSettingsViewModel : BaseViewModel, IBrowserSettingsViewModel
    {
        private BrowserViewMode viewMode;
        /// <summary>
        /// XmlSerializer runs the constructor before reading attributes, so saved XML without
        /// item_size keeps this default of 30.
        /// </summary>
        private int itemSize = 30;
        private bool descending;
        private BrowserSortMode sortMode;
        private BrowserSortMode folderSortMode;

        [XmlAttribute("item_size")]
        public int ItemSize
        {
            get { return itemSize; }
            set { Set(ref itemSize, value); }
        }

        [XmlAttribute("view_mode")]
        public BrowserViewMode ViewMode
        {
            get { return viewMode; }
            set
            {
                // The wrap flag is only touched when Set returns true, so assigning the same mode
                // does not call back into IsViewInWrapMode.
                if (Set(ref viewMode, value))
                    IsViewInWrapMode = viewMode == BrowserViewMode.Wrap;
            }
        }

        private bool isViewInWrapMode;
        /// <summary>
        /// Derived from view_mode, so only ViewMode is stored in the XML.
        /// </summary>
        [XmlIgnore]
        public bool IsViewInWrapMode
        {
            get { return isViewInWrapMode; }
            set {
                Set(ref isViewInWrapMode, value);
                // True maps to Wrap and false to Grid; the ViewMode setter calls back here only
                // when Set returns true for that mode.
                ViewMode = value ? BrowserViewMode.Wrap : BrowserViewMode.Grid;
            }
        }

        [XmlAttribute("sort_descending")]
        public bool Descending
        {
            get { return descending; }
            set { Set(ref descending, value); }
        }

        [XmlAttribute("sort_mode")]
        public BrowserSortMode SortMode
        {
            get { return sortMode; }
            set { Set(ref sortMode, value); }
        }

        [XmlAttribute("folder_sort_mode")]
        public BrowserSortMode FolderSortMode
        {
            get { return folderSortMode; }
            set { Set(ref folderSortMode, value); }
        }

        /// <summary>
        /// Each saved column becomes a repeated grid_column element; null until a layout is
        /// captured, and ApplySettingsToGridView then copies the current grid instead of reordering
        /// it.
        /// </summary>
        [XmlElement("grid_column")]
        public GridColumnSetting[] GridColumns { get; set; }

        public static BrowserSettingsViewModel LoadFromXml(string xml)
        {
            var serializer = new XmlSerializer(typeof(BrowserSettingsViewModel));
            // DTDs are prohibited and no resolver is set, so the reader neither processes a DTD
            // nor fetches external resources.
            var readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
            // Malformed XML or an unexpected root element makes Deserialize throw; nothing is
            // caught here.
            using (var xmlReader = XmlReader.Create(new StringReader(xml), readerSettings))
                return (BrowserSettingsViewModel)serializer.Deserialize(xmlReader);
        }

        public string SaveToXml()
        {
            // The runtime type is used, so members added by a derived class are serialized too.
            var saveType = this.GetType();
            var serializer = new XmlSerializer(saveType);
            var stringWriter = new StringWriter();
            var settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = false,
                    NamespaceHandling = NamespaceHandling.OmitDuplicates
                };
            // No declaration and no indentation, so the result is a single-line fragment.
            var xmlWriter = XmlWriter.Create(stringWriter, settings);
            serializer.Serialize(xmlWriter, this);
            return stringWriter.ToString();
        }

        public void ApplySettingsToGridView(GridViewColumnCollection columnCollection)
        {
            // Snapshot of the original order, taken before the loop moves columns, so the indexes
            // stored in headerIdDict still find the right column objects while the live collection
            // is reordered.
            var columns = new List<GridViewColumn>(columnCollection);
            if (GridColumns == null)
            {
                this.CopyGridViewSettings(columnCollection);
                return;
            }
            var actualGridColumnIndex = 0;
            // Maps each current header id to its original index, counting up in enumeration order;
            // ToDictionary throws if two columns share a header id.
            var headerIdDict = columnCollection.Select(GetHeaderId).ToDictionary(headerId => headerId, _ => actualGridColumnIndex++);
            var insertPosition = 0;
            for (var position = 0; position < GridColumns.Length; position++)
            {
                var columnSetting = GridColumns[position];
                // A saved header with no matching column is skipped.
                int actualGridColumnIdx;
                if (!headerIdDict.TryGetValue(columnSetting.Header, out actualGridColumnIdx))
                    continue;
                var column = columns[actualGridColumnIdx];
                columnCollection.Remove(column);
                column.Width = columnSetting.Width;
                // Matched columns are moved to the front in saved order. Example: saved [B, A]
                // over grid [A, B, C] gives [B, A, C] after the first step and stays [B, A, C]
                // after the second, with unmatched C left behind them.
                columnCollection.Insert(insertPosition++, column);
            }
        }
        
        public void CopyGridViewSettings(GridViewColumnCollection columnCollection)
        {
            // ActualWidth is the rendered width, whereas Width can be NaN for an auto-sized
            // column.
            GridColumns = columnCollection.Select(c => new GridColumnSetting { Header = GetHeaderId(c), Width = c.ActualWidth }).ToArray();
        }

        internal static string GetHeaderId(GridViewColumn column)
        {
            // Sorting menu headers use ColumnHeader, falling back to Header, as the id; any other
            // header uses ToString, so a null header throws.
            var sortingMenuItemViewModel = column.Header as ISortingMenuItemViewModel;
            if (sortingMenuItemViewModel != null)
                return sortingMenuItemViewModel.ColumnHeader ?? sortingMenuItemViewModel.Header;
            return column.Header.ToString();
        }
    }
}
