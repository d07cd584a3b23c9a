/*
 * Logging contract with one method per severity level, an Error overload taking an exception, and
 * disposal.
 */
using System;

namespace Infrastructure
{
    public interface ICustomLogger : IDisposable
    {
        void Debug(string msg);
        void Trace(string msg);
        void Warn(string msg);
        void Error(string msg, Exception ex);
        void Fatal(string msg);
        void Info(string msg);
        void Error(string msg);
    }
}
