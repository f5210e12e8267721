/*
 * Writes each log entry's text to the console, optionally colouring the line by level: green for
 * Debug, yellow for Warning, red for Error, and gray for anything else.
 */
using System;

namespace Selroto.Utilities.Logging
{
    public class ConsoleHandler : ILogHandler
    {
        private readonly bool useColours;
        private readonly object myLock = new object();

        public ConsoleHandler(bool useColours)
        {
            this.useColours = useColours;
        }

        public void Handle(ILogEntry logEntry)
        {
            if (useColours)
            {
                // The lock keeps this instance's callers from interleaving their colour change,
                // write and restore. The previous foreground colour is saved and put back so later
                // console output isn't left coloured. Without colours, the single write takes no
                // lock.
                lock (myLock)
                {
                    ConsoleColor color = Console.ForegroundColor;
                    switch (logEntry.Type)
                    {
                        case LogLevel.Debug:
                            Console.ForegroundColor = ConsoleColor.Green;
                            break;
                        case LogLevel.Warning:
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            break;
                        case LogLevel.Error:
                            Console.ForegroundColor = ConsoleColor.Red;
                            break;
                        default:
                            Console.ForegroundColor = ConsoleColor.Gray;
                            break;
                    }
                    Console.WriteLine(logEntry.ToString());
                    Console.ForegroundColor = color;
                }
                return;
            }
            Console.WriteLine(logEntry.ToString());
        }
    }
}
