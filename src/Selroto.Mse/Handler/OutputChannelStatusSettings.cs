/*
 * Reads the drift-check settings for an output channel from a bindings object at a VDOM path on
 * the MSE connection, and uses built-in defaults when a stored value is zero or negative.
 */
namespace Selroto.Mse.Handler
{
    using System;
    using Selroto.Mse.Handler.Model;
    using Selroto.Mse.MseClient;

    public class OutputChannelStatusSettings
    {
        internal const int DefaultDriftCheckPeriodInMilliseconds = 69;
        internal const int DefaultToleratedDriftInFrames = 5;

        private readonly OutputChannelStatusSettingsBindings bindings;

        public OutputChannelStatusSettings(MseConnection mseConnection, string vdomPath)
        {
            if (mseConnection == null) throw new ArgumentNullException("mseConnection");
            if (string.IsNullOrEmpty(vdomPath)) throw new ArgumentNullException("vdomPath");

            // Both properties below read this bindings object on each access instead of caching
            // its values here.
            this.bindings = mseConnection.GetOrCreateObject<OutputChannelStatusSettingsBindings>(vdomPath);
        }

        public int DriftCheckPeriodInMilliseconds
        {
            // A stored value of 0 or less counts as unset. For example, a DriftCheckPeriod of 0
            // yields 69, while 200 is returned as it is.
            get { return this.bindings.DriftCheckPeriod > 0 ? this.bindings.DriftCheckPeriod : DefaultDriftCheckPeriodInMilliseconds; }
        }

        public int ToleratedDriftInFrames
        {
            get { return this.bindings.ToleratedDrift > 0 ? this.bindings.ToleratedDrift : DefaultToleratedDriftInFrames; }
        }
    }
}
