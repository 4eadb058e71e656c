using System.Collections.Generic;

namespace Powers
{
	public class Context
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public T Get<T>(string key)
		{
			object value;
			return _values.TryGetValue(key, out value) && value is T ? (T)value : default(T);
		}

		public float GetFloat(string key)
		{
			return Get<float>(key);
		}

		public bool HasValue(string key)
		{
			return Get<object>(key) != null;
		}

		public bool ContainsKey(string key)
		{
			return _values.ContainsKey(key);
		}

		public void Set(string key, object value)
		{
			_values[key] = value;
		}

		public void Remove(string key)
		{
			_values.Remove(key);
		}
	}
}
