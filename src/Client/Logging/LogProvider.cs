/*
 * Gives each calling class a TraceLog named after the full name of its declaring type.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PasswordManagement.Client.Logging
{
    internal static class LogProvider
    {
        /// <summary>
        /// NoInlining keeps this method its own stack frame, so frame 1 is its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger()
        {
            return new TraceLog(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }
    }
}
