using System;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	/// <summary>
	/// Used to convert Pilot DataElement database ids to payload URIs.
	/// </summary>
	/// <example>
	/// DataElementPayloadUriBuilder builder = new DataElementPayloadUriBuilder();
	/// builder.PilotAppServerUrl = new Uri("http://host:port/rest/param/value");
	/// builder.PathTemplate = "payloads/{id}/data";
	/// Console.WriteLine(builder.BuildUri("123")); // http://host:port/payloads/123/data
	/// </example>
	public class DataElementPayloadUriBuilder
	{
		public const string UriPathTemplateIdPlaceholder = "{id}";

		const string DefaultPathTemplate = "dataelements/{id}/payload";

		readonly UriBuilder uriBuilder;

		public DataElementPayloadUriBuilder()
		{
			this.PathTemplate = DataElementPayloadUriBuilder.DefaultPathTemplate;
			this.uriBuilder = new UriBuilder();
		}

		/// <summary>
		/// The getter returns only scheme, host and port. Any path in the value that was set is
		/// dropped.
		/// </summary>
		public Uri PilotAppServerUrl
		{
			get
			{
				// E.g. Uri.GetLeftPart of http://host:port/rest/param/value gives http://host:port
				return new Uri(this.uriBuilder.Uri.GetLeftPart(UriPartial.Authority));
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}

				this.uriBuilder.Scheme = value.Scheme;
				this.uriBuilder.Host = value.Host;
				this.uriBuilder.Port = value.Port;
			}
		}

		public string PathTemplate { get; set; }

		/// <summary>
		/// This reuses one shared UriBuilder, so concurrent calls can overwrite each other's Path.
		/// The placeholder "{id}" is replaced at every occurrence.
		/// </summary>
		public Uri BuildUri(string databaseId)
		{
			uriBuilder.Path = PathTemplate.Replace(DataElementPayloadUriBuilder.UriPathTemplateIdPlaceholder, databaseId);
			return uriBuilder.Uri;
		}
	}
}
