using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Selroto.Utilities.Logging;

namespace Selroto.FenleRio
{
    /// <summary>
    /// One renderer of the engine, addressed by <see cref="RendererId"/> as the prefix of its
    /// commands ("RENDERER" for the main output, or the id the engine gave an editor renderer).
    /// Commands go out through <see cref="Commander"/>. The command texts of SetObject,
    /// ShowPosition, Redraw and GetPosition are this class's choice:
    /// "&lt;id&gt; SET_OBJECT &lt;object&gt;", "&lt;id&gt;*STAGE SHOW &lt;position&gt;",
    /// "&lt;id&gt; REDRAW" and "&lt;id&gt;*STAGE GET_POSITION".
    /// </summary>
    public class VizEngineRenderer
    {
        public VizCommander Commander { get; set; }

        public string RendererId { get; set; }

        /// <summary>
        /// Puts an object, e.g. "SCENE*news/top", on the renderer. Sent without waiting for a reply.
        /// </summary>
        public Task SetObject(string poolObject)
        {
            return Commander.StartNewTextQuery(RendererId + " SET_OBJECT " + poolObject, false);
        }

        /// <summary>
        /// Moves the stage to a position: seconds, or a tag such as "$O". Sent without waiting
        /// for a reply.
        /// </summary>
        public Task ShowPosition(string position)
        {
            return Commander.StartNewTextQuery(RendererId + "*STAGE SHOW " + position, false);
        }

        /// <summary>
        /// Renders the renderer's content again. Sent without waiting for a reply.
        /// </summary>
        public Task Redraw()
        {
            return Commander.StartNewTextQuery(RendererId + " REDRAW", false);
        }

        /// <summary>
        /// Gets the stage position in seconds; the reply is read in invariant culture.
        /// </summary>
        public Task<double> GetPosition()
        {
            return Commander.StartNewTextQuery(RendererId + "*STAGE GET_POSITION").ContinueWith(t =>
            {
                double position;
                // A reply that is not a number (an error becomes "") faults the returned task.
                if (!double.TryParse(t.Result, NumberStyles.Any, CultureInfo.InvariantCulture, out position))
                {
                    throw new FormatException("Stage position: could not parse the return value '" + t.Result + "' as a double.");
                }
                return position;
            });
        }

        /// <summary>
        /// Builds the text that follows "…*FUNCTION*ControlObject*in " to set the given fields:
        /// "SET " and one "ON &lt;field&gt; SET &lt;value&gt;" a field, one a line. For example
        /// {1: Hello, 2: World} gives "SET ON 1 SET Hello\nON 2 SET World".
        /// </summary>
        public string AssignValuesToControlObjectCommand(IDictionary<string, string> fieldValues)
        {
            return "SET " + string.Join("\n", fieldValues.Select(field => "ON " + field.Key + " SET " + field.Value));
        }

        /// <summary>
        /// Rethrows the first exception of a faulted task as it is, after logging it with the
        /// message. Does nothing for a task that did not fault.
        /// </summary>
        public static void ThrowIfFaulted(Task task, string message)
        {
            if (task.IsFaulted)
            {
                var exception = task.Exception.InnerException;
                AppLog.Error(message + " " + exception.Message);
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }
    }
}
