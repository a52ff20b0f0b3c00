using System;

namespace Pelnetix
{
    /// <summary>
    /// The value of a call, or the error that stopped it; a failed call has Error set.
    /// </summary>
    public class Result<T>
    {
        public Result(T value, Exception error = null)
        {
            Value = value;
            Error = error;
        }

        public T Value { get; }

        public Exception Error { get; }
    }
}
