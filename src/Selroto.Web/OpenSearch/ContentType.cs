/*
 * Content kinds for items; the lowercase names let media-type prefixes parse directly.
 */
namespace Selroto.Web.OpenSearch
{
    public enum ContentType
    {
        unknown,
        video,
        audio,
        image,
        archive,
        document,
        package,
        web
    }
}
