/*
 * Builds one HTML page for the pilot video player by collecting script, style and body text and
 * substituting them into a template read from resources. Callers add any number of scripts and
 * styles and set a body, possibly using the default-resource getters as sources, then call
 * Assemble. Assemble only reads the collected state, so it can be called again after further
 * additions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    public sealed class PilotVideoPlayerHtmlBuilder
    {
        private readonly List<string> scripts;
        private readonly List<string> styles;
        private string bodySource;

        public PilotVideoPlayerHtmlBuilder()
        {
            scripts = new List<string>();
            styles = new List<string>();
        }

        public void AddScript(string scriptSource)
        {
            scripts.Add(scriptSource);
        }

        public void AddStyle(string styleSource)
        {
            styles.Add(styleSource);
        }

        public void SetBody(string bodySource)
        {
            this.bodySource = bodySource;
        }

        /// <summary>
        /// Only returns the resource text; nothing is added to the builder until the caller passes
        /// it to AddScript.
        /// </summary>
        public string GetDefaultScript()
        {
            return ResourceUtility.ReadResource("pilot video player script.js");
        }

        public string GetDefaultStyle()
        {
            return ResourceUtility.ReadResource("pilot video player style.css");
        }

        public string GetDefaultBody()
        {
            return ResourceUtility.ReadResource("pilot video player body.html");
        }

        public string Assemble()
        {
            // Each script gets its own tag, joined in the order added; with no scripts the result
            // is empty and the placeholder simply disappears.
            var combinedScripts = string.Concat(scripts.Select(scriptSource => "<script>" + scriptSource + "</script>"));
            var combinedStyles = string.Concat(styles.Select(styleSource => "<style>" + styleSource + "</style>"));
            var lTextReplacementResult = new StringBuilder(ResourceUtility.ReadResource("pilot video player template.html"));
            // Replacement matches the exact placeholder text, tags included; if the template lacks
            // it, the content is silently not inserted.
            lTextReplacementResult.Replace("<script>/*PLACEHOLDER*/</script>", combinedScripts);
            lTextReplacementResult.Replace("<style>/*PLACEHOLDER*/</style>", combinedStyles);
            // Without a prior SetBody call bodySource is null, and StringBuilder.Replace then
            // removes the body placeholder, leaving an empty page body.
            lTextReplacementResult.Replace("<body>/*PLACEHOLDER*/</body>", bodySource);
            return lTextReplacementResult.ToString();
        }
    }
}
