/*
 * Fills brace placeholders in log messages from the argument list and writes each entry as one
 * line to System.Diagnostics.Trace, with its level, logger name and any exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PasswordManagement.Client.Logging
{
    // Writes each entry, its placeholders filled, to System.Diagnostics.Trace
    [ExcludeFromCodeCoverage]
    internal class TraceLog : ILog
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\w+)\}");
        private readonly string _name;

        public TraceLog(string name)
        {
            _name = name;
        }

        public void Trace(string message, params object[] args)
        {
            Write("TRACE", message, null, args);
        }

        public void Debug(string message, params object[] args)
        {
            Write("DEBUG", message, null, args);
        }

        public void ErrorException(string message, Exception exception, params object[] args)
        {
            Write("ERROR", message, exception, args);
        }

        private void Write(string level, string message, Exception exception, object[] args)
        {
            var names = new List<string>();
            // A numeric placeholder picks the argument at that index. A named one takes the index
            // of its first appearance among named placeholders, so "{user} on {host} by {user}"
            // with args ("a", "b") gives "a on b by a". A placeholder whose index has no argument
            // stays as written.
            var text = Placeholder.Replace(message, match =>
            {
                var name = match.Groups[1].Value;
                if (!int.TryParse(name, out var index))
                {
                    if (!names.Contains(name))
                    {
                        names.Add(name);
                    }

                    index = names.IndexOf(name);
                }

                return index < args.Length ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : match.Value;
            });

            // When there is an exception, its ToString form follows the message on a new line.
            System.Diagnostics.Trace.WriteLine($"{level} {_name}: {text}{(exception == null ? string.Empty : Environment.NewLine + exception)}");
        }
    }
}
