/*
 * Supplies editor dependencies: background and GUI task schedulers, a media source URI and a web
 * request factory.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Selroto.Vdf.Controls.Wpf.APISuggestion
{
    public interface IEditorResources
    {
        TaskScheduler TaskSchedulerForBackground { get; }
        TaskScheduler TaskSchedulerForGui { get; }
        Uri MediaSourceUri { get; }
        WebRequest CreateWebRequest(Uri uri);
    }
}
