/*
 * Holds a preview server's host text and a string-to-string settings dictionary, bound by
 * attribute to the "host" and "settings" sub-paths of its XML node.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Preview.Model
{
	public class PreviewServerModel : NotifyPropertyChangedBase
	{
		private string host = string.Empty;
		private ObservableDictionary<string, string> settings = new ObservableDictionary<string, string>();

		[BindText(SubPath = "host")]
		public string Host
		{
			get { return host; }
			set { Set(ref host, value); }
		}

		[BindChildren(SubPath = "settings")]
		public ObservableDictionary<string, string> Settings
		{
			// Recreates the dictionary if the field is null, so callers never get null.
			get { return settings ?? (settings = new ObservableDictionary<string, string>()); }
		}
	}
}
