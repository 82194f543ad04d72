// Stand-in for Ninject 1.x: log4net integration (ILogger named after the type being activated).
using System;
using log4net;
using Ninject.Core;
using Ninject.Core.Logging;

namespace Ninject.Integration.Log4net
{
    /// <summary>Makes every requested ILogger a log4net logger named after the requesting type.</summary>
    public class Log4netModule : StandardModule
    {
        public override void Load()
        {
            BindProvider(typeof(ILogger), context => new Log4netLogger(LogManager.GetLogger(context.Target ?? context.Service)));
        }
    }

    internal sealed class Log4netLogger : ILogger
    {
        private readonly ILog log;

        public Log4netLogger(ILog log)
        {
            this.log = log;
        }

        public bool IsDebugEnabled { get { return log.IsDebugEnabled; } }

        public void Debug(string format, params object[] args)
        {
            if (log.IsDebugEnabled) log.Debug(LogFormat.Apply(format, args));
        }

        public void Debug(Exception ex, string format, params object[] args)
        {
            if (log.IsDebugEnabled) log.Debug(LogFormat.Apply(format, args), ex);
        }

        public void Info(string format, params object[] args)
        {
            if (log.IsInfoEnabled) log.Info(LogFormat.Apply(format, args));
        }

        public void Warn(string format, params object[] args)
        {
            if (log.IsWarnEnabled) log.Warn(LogFormat.Apply(format, args));
        }

        public void Warn(Exception ex, string format, params object[] args)
        {
            if (log.IsWarnEnabled) log.Warn(LogFormat.Apply(format, args), ex);
        }

        public void Error(string format, params object[] args)
        {
            if (log.IsErrorEnabled) log.Error(LogFormat.Apply(format, args));
        }

        public void Error(Exception ex, string format, params object[] args)
        {
            if (log.IsErrorEnabled) log.Error(LogFormat.Apply(format, args), ex);
        }
    }
}
