using System;
using System.Linq;

namespace Selroto.Trio.Core
{
    /// <summary>
    /// Contains a Macro Command for Trio and its result.
    /// </summary>
    public class TrioMacroCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrioMacroCommandEventArgs"/> class.
        /// </summary>
        /// <param name="command">The macro command.</param>
        /// <param name="parameters">The parameters for the macro command.</param>
        public TrioMacroCommandEventArgs(string command, params string[] parameters)
        {
            // Only parameters are passed through QuoteIfNeeded; the command itself is joined as
            // is. Example: ("load", "my show", "x") gives load "my show" x.
            TrioMacroCommand = string.Join(" ", new[] { command }.Concat(parameters.Select(QuoteIfNeeded)));
        }

        /// <summary>
        /// Gets or sets the result of a macro command.
        /// <para>
        /// If this value is <see langword="null"/> then an error occurred when parsing
        /// the macro and there was no result.
        /// </para>
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets the macro command.
        /// </summary>
        public string TrioMacroCommand { get; }

        /// <summary>
        /// Quotes the parameter if it contains spaces.
        /// </summary>
        private static string QuoteIfNeeded(string parameter)
        {
            // Only a space triggers quoting, and quotes already inside the parameter are left
            // untouched. A null parameter throws here.
            return !parameter.Contains(" ") ? parameter : "\"" + parameter + "\"";
        }
    }
}
