/*
 * Three video device kinds, numbered 0, 1 and 2 in declaration order.
 */
namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    public enum VideoDeviceType
    {
        VizVideo, MvcpServer, DummyServer
    }
}
