using System;
using System.Collections.Generic;

namespace Five.Utility
{
	/// <summary>
	/// Reuses objects: Get hands out an idle one (or a new one), Recycle takes it back.
	/// </summary>
	public class Pool<T>
	{
		private readonly Func<T> create;
		private readonly Action<T> onGet;
		private readonly Action<T> onRecycle;
		private readonly Action<T> onDispose;
		private readonly List<T> items = new List<T>();		// every item this pool made
		private readonly Stack<T> idle = new Stack<T>();

		public Pool(Func<T> create, Action<T> onGet, Action<T> onRecycle, Action<T> onDispose, int initialCount)
		{
			this.create = create;
			this.onGet = onGet;
			this.onRecycle = onRecycle;
			this.onDispose = onDispose;

			for (int i = 0; i < initialCount; i++) {
				T item = create();
				items.Add(item);
				Recycle(item);
			}
		}

		public T Get()
		{
			T item;
			if (idle.Count > 0) {
				item = idle.Pop();
			} else {
				item = create();
				items.Add(item);
			}
			onGet(item);
			return item;
		}

		public void Recycle(T item)
		{
			onRecycle(item);
			idle.Push(item);
		}

		public void Dispose()
		{
			foreach (T item in items) {
				onDispose(item);
			}
			items.Clear();
			idle.Clear();
		}
	}
}
