/*
 * A TraceListener that writes to a TextWriter, created from a stream or a file path, or passed in
 * directly. Each WriteLine is prefixed with the current time as "HH:mm:ss - ". Write, WriteLine,
 * Flush and Close swallow exceptions from the writer, and a null writer turns writing and flushing
 * into no-ops. The writer can be swapped at any time through the Writer property.
 */
#region Imports
using System;
using System.Diagnostics;
using System.IO;
#endregion

namespace ThrottleLibrary.Util
{
    public class TextWriterTraceListener : TraceListener
    {
        #region Private members
        private TextWriter writer;
        #endregion

        #region Constructors

        /// <summary>
        /// With no writer, output is discarded until Writer is set. The listener is named
        /// "TextWriter", while the other constructors default to "".
        /// </summary>
        public TextWriterTraceListener()
            : base("TextWriter")
        {
        }

        public TextWriterTraceListener(Stream stream)
            : base("")
        {
            writer = new StreamWriter(stream);
        }

        public TextWriterTraceListener(String fileName)
            : base("")
        {
            // Passing false overwrites an existing file instead of appending.
            writer = new StreamWriter(fileName, false);
        }

        public TextWriterTraceListener(TextWriter writer)
            : base("")
        {
            this.writer = writer;
        }

        public TextWriterTraceListener(Stream stream, string name)
            : base((name == null) ? string.Empty : name)
        {
            writer = new StreamWriter(stream);
        }
        public TextWriterTraceListener(String fileName, string name)
            : base((name == null) ? string.Empty : name)
        {
            // This also overwrites an existing file.
            writer = new StreamWriter(fileName);
        }
        public TextWriterTraceListener(TextWriter writer, string name)
            : base((name == null) ? string.Empty : name)
        {
            this.writer = writer;
        }
        #endregion

        #region Methods

        public TextWriter Writer
        {
            get { return writer; }
            set { writer = value; }
        }
        public override void Close()
        {
            if (writer != null)
            {
                try
                {
                    writer.Close();
                }
                catch (Exception ex)
                {
                    // Ignore
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an explicit dispose closes the writer; the finalizer path leaves it alone.
                Close();
            }
        }
        public override void Flush()
        {
            if (writer != null)
            {
                try
                {
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    // Ignore
                }
            }
        }
        public override void Write(string message)
        {
            try
            {
                // NeedIndent and WriteIndent come from TraceListener and prepend the current
                // indentation.
                if (NeedIndent)
                {
                    WriteIndent();
                }
                if (writer != null)
                {
                    writer.Write(message);
                }
            }
            catch (Exception ex)
            {
                // Ignore
            }
        }

        public override void WriteLine(string message)
        {
            try
            {
                if (NeedIndent)
                {
                    WriteIndent();
                }
                if (writer != null)
                {
                    // For example, "14:05:09 - message". Text written through Write gets no
                    // timestamp.
                    writer.WriteLine(DateTimeExt.Now.ToString("HH:mm:ss") + " - " + message);
                }
                // After a line ends, the next write starts a fresh line, so indentation applies to
                // it.
                NeedIndent = true;
            }
            catch (Exception ex)
            {
                // Ignore
            }
        }
        #endregion
    }
}
