/*
 * Logging contract for the client, whose messages carry placeholders filled from the trailing
 * arguments.
 */
using System;

namespace PasswordManagement.Client.Logging
{
    internal interface ILog
    {
        void Trace(string message, params object[] args);

        void Debug(string message, params object[] args);

        void ErrorException(string message, Exception exception, params object[] args);
    }
}
