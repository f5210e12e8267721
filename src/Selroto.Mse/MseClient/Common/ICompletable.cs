/*
 * Models a writable completion flag whose changes are observed through property change events.
 */
using System.ComponentModel;

namespace Selroto.Mse.MseClient.Common
{
    public interface ICompletable : INotifyPropertyChanged
    {
        bool IsComplete { get; set; }
    }
}
