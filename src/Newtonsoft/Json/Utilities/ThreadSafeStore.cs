using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
	/// <summary>
	/// A lookup that creates missing values on demand and replaces its
	/// dictionary on every insert, so reads need no lock.
	/// </summary>
	internal class ThreadSafeStore<TKey, TValue>
	{
		private Dictionary<TKey, TValue> _store;
		private readonly Func<TKey, TValue> _creator;
		private readonly object _lock = new object ();

		public ThreadSafeStore (Func<TKey, TValue> creator)
		{
			if (creator == null)
				throw new ArgumentNullException ("creator");

			_creator = creator;
		}

		public TValue Get (TKey key)
		{
			if (_store == null)
				return AddValue (key);

			TValue value;
			if (!_store.TryGetValue (key, out value))
				return AddValue (key);

			return value;
		}

		private TValue AddValue (TKey key)
		{
			// The creator runs outside the lock, so two threads may both create a value for one
			// key; only the first one stored is returned.
			TValue value = _creator (key);

			lock (_lock) {
				if (_store == null) {
					_store = new Dictionary<TKey, TValue> ();
					_store[key] = value;
				} else {
					// Another thread may have added the value in the meantime.
					TValue existing;
					if (_store.TryGetValue (key, out existing))
						return existing;

					// Readers in Get take no lock, so a full copy is filled and then swapped in,
					// never mutated in place.
					var newStore = new Dictionary<TKey, TValue> (_store);
					newStore[key] = value;
					_store = newStore;
				}

				return value;
			}
		}
	}
}
