/*
 * Holds the Trio state, settings and show for one MSE connection. Load must be called once with a
 * non-null connection; it sets Mse, loads the settings from a path specific to this machine and
 * only then creates TrioShow, so both stay null until it runs.
 */
using System;
using System.Net.Http;
using Selroto.Mse.Config;
using Selroto.Mse.MseClient;
using Selroto.Mse.Show;

namespace Selroto.Trio.Controls.Wpf
{
    public class TrioBody
    {
        public TrioBody(TrioState trioState = null)
        {
            TrioState = trioState ?? new TrioState();
            TrioSettings = new TrioSettings();
        }

        public TrioState TrioState { get; }

        public HttpClient HttpClient { get; }

        public TrioSettings TrioSettings { get; }

        public MseConnection Mse { get; private set; }

        public TrioShow TrioShow { get; private set; }

        public void Load(MseConnection mse)
        {
            if (mse == null) throw new ArgumentNullException(nameof(mse));
            if (Mse != null) throw new InvalidOperationException("Already loaded.");

            Mse = mse;

            // Example: on a machine named STUDIO1 the settings path is /config/trio/local/STUDIO1.
            var localsettings = "/config/trio/local/" + Environment.MachineName;

            TrioSettings.Load(mse, localsettings);

            TrioShow = new TrioShow();
        }
    }
}
