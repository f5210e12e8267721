/*
 * Declares a COM-visible trace source with an id, friendly name and enabled flag; lacking an
 * InterfaceType attribute, it gets COM's default dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("A2D1DF45-13E4-4E12-ADF9-4DC65314B778")]
    public interface ITraceSource
    {
	    String Id { get; }
	    String UserFriendlyName { get; }
	    bool Enabled { get; }

	    void Initialize(String id, String userFriendlyName);
        void SetSettingsPath(String vdomPath);
    }
}
