using System;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.Web.SyndicationService
{
    public interface ISyndicationServiceAsync
    {
        IObservable<ServiceDocument> GetServiceDocument();
        IObservable<ServiceDocument> GetServiceDocument(Uri uri);
        Task<SyndicationFeed> GetFeedAsync(string collection);
        Task<SyndicationFeed> GetFeedAsync(Uri uri);
        Task<SyndicationFeed> GetFeedAsync(Uri uri, CancellationToken cancellationToken);
        SyndicationFeed GetFeed(Uri uri);
        SyndicationFeed GetFeed(string collection);
        IObservable<SyndicationItem> PostItem(SyndicationItem item, Uri postUri);
        IObservable<SyndicationItem> PutItem(SyndicationItem item, Uri postUri);
        IObservable<SyndicationItem> GetItem(Uri getUri);
    }
}
