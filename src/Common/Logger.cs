/*
 * Formats log lines and writes them to standard error. The three public levels differ only in the
 * label they pass to one shared writer, so every level lands in the same stream in call order.
 */
using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Writes one line per message to standard error: time, level, class.method and the message.
    /// </summary>
    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void Debug(string className, string methodName, string message)
        {
            Write("DEBUG", className, methodName, message);
        }

        public void Info(string className, string methodName, string message)
        {
            Write("INFO", className, methodName, message);
        }

        public void Error(string className, string methodName, string message)
        {
            Write("ERROR", className, methodName, message);
        }

        private static void Write(string level, string className, string methodName, string message)
        {
            // Uses local time to the millisecond, so lines carry no time zone.
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {className}.{methodName}: {message}");
        }
    }
}
