using System;
using System.IO;

namespace Dazzle.Logger
{
    /// <summary>
    /// Info is the default, so a level that fails to parse is traced at Info.
    /// </summary>
    public enum TraceKind
    {
        Verbose = -1,
        Info = 0,
        Warning,
        Error
    }

    /// <summary>
    /// Writes trace lines (time, category, kind, text) to the user's trace file. Tracing never
    /// throws: a line that can't be written is dropped.
    /// </summary>
    public sealed class Tracer
    {
        public static readonly Tracer CleanUp = new Tracer("CleanUp");
        public static readonly Tracer ConnectionLeasing = new Tracer("ConnectionLeasing");
        public static readonly Tracer AccountConfig = new Tracer("AccountConfig");
        public static readonly Tracer AccountConfigJS = new Tracer("AccountConfigJS");
        public static readonly Tracer AccountMigration = new Tracer("AccountMigration");
        public static readonly Tracer Web = new Tracer("Web");
        public static readonly Tracer AML = new Tracer("AML");
        public static readonly Tracer AMLJS = new Tracer("AMLJS");

        /// <summary>
        /// %LOCALAPPDATA%\Obrotro\Dazzle\Logs\Trace.log
        /// </summary>
        public static readonly string TraceFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                               "Obrotro", "Dazzle", "Logs", "Trace.log");

        private static readonly object WriteLock = new object();

        private readonly string category;

        private Tracer(string category)
        {
            this.category = category;
        }

        public void Trace(string format, params object[] args) => Write(TraceKind.Info, format, args);

        public void Trace(TraceKind kind, string format, params object[] args) => Write(kind, format, args);

        public void Trace(string text, Exception e) => Write(TraceKind.Info, text, null, " - " + e);

        public void Error(string format, params object[] args) => Write(TraceKind.Error, format, args);

        public void Error(Exception e, string format, params object[] args) => Write(TraceKind.Error, format, args, " - " + e);

        /// <summary>
        /// Traces the start of a block now and its end when the result is disposed.
        /// </summary>
        public IDisposable Block(string format, params object[] args)
        {
            Write(TraceKind.Info, format, args, prefix: "Begin ");
            return new BlockEnd(() => Write(TraceKind.Info, format, args, prefix: "End "));
        }

        /// <summary>
        /// Text without arguments is taken as it stands, so braces in it need no escaping.
        /// </summary>
        private void Write(TraceKind kind, string format, object[] args, string suffix = "", string prefix = "")
        {
            try
            {
                string text = args == null || args.Length == 0 ? format : string.Format(format, args);
                lock (WriteLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(TraceFile));
                    File.AppendAllText(TraceFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{category}] {kind}: {prefix}{text}{suffix}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
            }
        }

        private sealed class BlockEnd : IDisposable
        {
            private Action end;

            public BlockEnd(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                end?.Invoke();
                end = null;
            }
        }
    }
}
