/*
 * Reports progress by calling the supplied callback straight away on the reporting thread; a null
 * callback is rejected when the object is built.
 */
using System;

namespace SyvaTro.Helpers
{
    public class DirectProgress<T> : IProgress<T>
    {
        private readonly Action<T> _callback;

        public DirectProgress(Action<T> callback)
            => _callback = callback ?? throw new ArgumentNullException(nameof(callback));

        public void Report(T value)
            => _callback(value);
    }
}
