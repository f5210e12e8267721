/*
 * Exposes a VizVideoHandlerModel's settings as typed properties, turning its "yes"/"no" strings
 * into booleans, and builds a short display name that leaves out details equal to the defaults.
 */
using Selroto.Mse.Handler.Model;

namespace Selroto.Mse.Handler
{
    public class VizVideoHandler : VideoHandler
    {
        public const string DefaultVideoTransitionsScenePath = "Selroto/System/transitions";

        private readonly VizVideoHandlerModel vizVideoHandlerModel;

        public VizVideoHandler(VizVideoHandlerModel model) : base(model)
        {
            vizVideoHandlerModel = model;
        }

        public VizLayer VizLayer
        {
            get { return vizVideoHandlerModel.VizLayer; }
            set { vizVideoHandlerModel.VizLayer = value; }
        }

        public string DisplayName
        {
            get
            {
                // Example: host "render1", port "6100", fullscreen and channel 1 gives "render1",
                // while port "6200", clip mode and channel 2 gives "render1:6200 (Clip, Ch2)". Any
                // single non-default detail brings back the whole bracketed suffix.
                var result = Host;

                // Defaults to not show port or FS if we are using the defaults
                if (Port == "6100" && Fullscreen && ClipChannel == 1)
                    return result;

                if (Port != "6100")
                    result += ":" + Port;

                result += " (";
                result += (Fullscreen ? "Fs" : "Clip");
                result += ", Ch" + ClipChannel;
                result += ")";

                return result;
            }
        }

        public override bool Fullscreen
        {
            // Only the exact string "yes" reads as true; null or any other value reads as false,
            // and writing stores "yes" or "no".
            get { return vizVideoHandlerModel.Fullscreen == "yes"; }
            set { vizVideoHandlerModel.Fullscreen = value ? "yes" : "no"; }
        }

        public override bool UseTransitions
        {
            get { return vizVideoHandlerModel.UseTransitions == "yes"; }
            set { vizVideoHandlerModel.UseTransitions = value ? "yes" : "no"; }
        }

        public override string FullscreenScene
        {
            get { return vizVideoHandlerModel.FullscreenScene; }
            set { vizVideoHandlerModel.FullscreenScene = value; }
        }

        public override int ClipChannel
        {
            get { return vizVideoHandlerModel.ClipChannel; }
            set { vizVideoHandlerModel.ClipChannel = value; }
        }

        public override int AlternateClipChannel
        {
            get { return vizVideoHandlerModel.AlternateClipChannel; }
            set { vizVideoHandlerModel.AlternateClipChannel = value; }
        }
    }
}
