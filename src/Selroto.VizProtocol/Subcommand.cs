using System;
using System.Collections.Generic;


namespace Selroto.VizProtocol
{
    /// <summary>
    /// Helpers so subcommand lists can be built with collection initializers from a flag and text.
    /// </summary>
    public static class SubcommandExtensions
    {
        public static void Add(this ICollection<Subcommand> subcommands, bool isRequest, string command)
        {
            if (subcommands == null)
                throw new ArgumentNullException("subcommands");

            subcommands.Add(new Subcommand(isRequest, command));
        }

        /// <summary>
        /// Each string is added in enumeration order with the same isRequest flag. An empty
        /// sequence adds nothing.
        /// </summary>
        public static void AddRange(this ICollection<Subcommand> subcommands, bool isRequest, IEnumerable<string> commands)
        {
            if (subcommands == null)
                throw new ArgumentNullException("subcommands");
            if (commands == null)
                throw new ArgumentNullException("commands");

            foreach (var command in commands)
            {
                subcommands.Add(isRequest, command);
            }
        }
    }

    /// <summary>
    /// A command to Viz.
    /// </summary>
    public class Subcommand
    {
        /// <summary>
        /// Creates a new subcommand.
        /// </summary>
        /// <param name="isRequest">True if the subcommand is a request - answered by Viz - or a non-request.</param>
        /// <param name="command">The text of the command.</param>
        public Subcommand(bool isRequest, string command)
        {
            Command = command;
            IsRequest = isRequest;
        }

        /// <summary>
        /// The command name.
        /// </summary>
        public string Command { get; private set; }

        /// <summary>
        /// Gets whether the subcommand is a request - answered by the Viz engine - or a non-request.
        /// </summary>
        public bool IsRequest { get; private set; }
    }
}
