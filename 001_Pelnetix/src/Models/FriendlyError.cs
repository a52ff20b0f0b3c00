/*
 * An exception that carries a title and optional debug info for display. When it wraps another
 * exception, it puts the generic unexpected-error text before that exception's message and keeps
 * it as InnerException.
 */
using System;

namespace Pelnetix.Models
{
    public class FriendlyError : Exception
    {
        public string Title { get; private set; }
        public string DebugInfo { get; private set; }

        public FriendlyError(string title, string message, string debugInfo = null) : base(message)
        {
            Title = title;
            DebugInfo = debugInfo;
        }

        public FriendlyError(Exception ex)
            : base(Strings.AlertMessageUnexpectedError + " " + ex.Message, ex)
        {
            Title = Strings.AlertTitleUnexpectedError;
        }
    }
}
