/*
 * Writes service messages to the console with a timestamp and entry type when the process runs
 * interactively, and to the Application event log otherwise. Every public method goes through
 * Write, which swallows any logging exception, so diagnostics never make a caller fail.
 */
using System;
using System.Diagnostics;

namespace Torrevan.Agent.Service.Infrastructure
{
    internal static class ServiceDiagnostics
    {
        private const string SourceName = "Torrevan.Agent.Service";

        public static void Info(string message)
        {
            Write(message, EventLogEntryType.Information);
        }

        public static void Error(string message)
        {
            Write(message, EventLogEntryType.Error);
        }

        public static void Error(string message, Exception exception)
        {
            if (exception == null)
            {
                Write(message, EventLogEntryType.Error);
                return;
            }

            // The exception's string form, including its stack trace, follows the message on a new
            // line; a null message becomes empty.
            Write((message ?? string.Empty) + Environment.NewLine + exception, EventLogEntryType.Error);
        }

        private static void Write(string message, EventLogEntryType type)
        {
            try
            {
                if (Environment.UserInteractive)
                {
                    Console.WriteLine("[{0:yyyy-MM-dd HH:mm:ss}] {1}: {2}", DateTime.Now, type, message ?? string.Empty);
                    return;
                }

                EventLog.WriteEntry("Application", "Torrevan.Agent.Service: " + (message ?? string.Empty), type);
            }
            catch
            {
                // Logging failures are ignored.
            }
        }
    }
}
