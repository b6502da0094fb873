/*
 * Passes each reported value straight to the callback on the reporting thread, without capturing a
 * synchronization context.
 */
#region Usings

using System;

#endregion

namespace IxtaNia.Install
{
	internal class DirectProgress<T> : IProgress<T>
	{
		private readonly Action<T> _callback;

		public DirectProgress(Action<T> callback)
		{
			_callback = callback;
		}

		public void Report(T value)
		{
			_callback.Invoke(value);
		}
	}
}
