/*
 * Defines the exception type for drawing-canvas errors, with the standard constructor set
 * including serialization support.
 */
using System;
using System.Runtime.Serialization;
using Keysight.BenchVue.Common.Properties;

namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools 
{
    [Serializable]
    public class DrawingCanvasException : Exception
    {
        public DrawingCanvasException(string message)
            : base(message)
        {
        }

        public DrawingCanvasException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// With no message given, the text is read from the application setting UnknownException.
        /// </summary>
        public DrawingCanvasException()
            : base(Properties.Settings.Default.UnknownException)
        {
        }

        /// <summary>
        /// Needed so the [Serializable] type can be rebuilt from serialized data.
        /// </summary>
        protected DrawingCanvasException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
