/*
 * Stand-in for the LibLog source package, which is not served in a form a PackageReference copies.
 * It offers only what IxtaNia.Install calls: a logger named after the calling class that writes
 * its lines through System.Diagnostics.Trace, with that name as the category.
 */
using System;
using System.Diagnostics;

namespace IxtaNia.Install.Logging
{
    internal interface ILog
    {
        void Info(string message);

        void Warn(Exception exception, string message);
    }

    internal static class LogProvider
    {
        /// <summary>
        /// Called from a static field initializer, the caller is that class's static constructor.
        /// </summary>
        public static ILog GetCurrentClassLogger()
        {
            return new TraceLog(new StackFrame(1).GetMethod()?.DeclaringType?.FullName ?? "");
        }

        private class TraceLog : ILog
        {
            private readonly string _name;

            public TraceLog(string name) => _name = name;

            public void Info(string message) => Trace.WriteLine("INFO " + message, _name);

            public void Warn(Exception exception, string message) => Trace.WriteLine($"WARN {message}: {exception}", _name);
        }
    }
}
