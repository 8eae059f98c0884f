/*
 * Logs a decorated method's lifecycle through MethodDecorator.Fody. Init stores the method and its
 * arguments, then OnEntry, OnExit and OnException each build a LogEntry with a stage label and
 * pass it to LogHandler.Log without the Telegram flag. The other callbacks read _method, so Init
 * must run first on the same instance or GetQualifiedMethodName throws.
 */
using MethodDecorator.Fody.Interfaces;
using System;
using System.Linq;
using System.Reflection;

namespace SelfUI.Handlers
{
    public class LogAspect : Attribute, IMethodDecorator
    {
        private MethodBase _method;
        private object[] _arguments;

        public void OnEntry()
        {
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Enter", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnExit()
        {
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exit", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnException(Exception ex)
        {
            // Only the exception message is logged here, not the call arguments.
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exception", new object[] { ex.Message });
            LogHandler.Log(logEntry.ToString());
        }

        public void Init(object instance, MethodBase method, object[] args)
        {
            _method = method;
            _arguments = args;
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Init", args);
            LogHandler.Log(logEntry.ToString());
        }

        private string GetQualifiedMethodName()
        {
            // For GetProcess on SelfUI.Handlers.ServerHandler this gives
            // 'SelfUI.Handlers.ServerHandler.GetProcess'. With no declaring type it gives just the
            // method name.
            var typePrefix = _method.DeclaringType != null ? _method.DeclaringType.FullName + "." : string.Empty;
            return typePrefix + _method.Name;
        }

        private class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public string MethodName { get; set; }
            public string Type { get; set; }
            public object[] Parameters { get; set; }

            public LogEntry(DateTime timestamp, string methodName, string type, object[] parameters)
            {
                Timestamp = timestamp;
                MethodName = methodName;
                Type = type;
                Parameters = parameters;
            }

            public override string ToString()
            {
                // A null or empty array prints 'No parameters'. Otherwise the elements are joined
                // with ', ' using their ToString, and null elements come out empty.
                var parameterString = Parameters != null && Parameters.Length > 0 ? string.Join(", ", Parameters) : "No parameters";
                return $"[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Type}: {MethodName} | Params: {parameterString}";
            }
        }
    }
}
