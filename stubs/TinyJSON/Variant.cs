// Small working replacement for TinyJSON, written for this project from its callers in src/: the tree JSON.Load returns.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TinyJSON
{
	public abstract class Variant
	{
		public virtual Variant this[string key] => throw new InvalidOperationException("Not a JSON object: " + this);
		public virtual Variant this[int index] => throw new InvalidOperationException("Not a JSON array: " + this);

		public T Make<T>() => (T)Decoder.Make(this, typeof(T));

		public static explicit operator string(Variant v) => v?.ToString();
		public static explicit operator float(Variant v) => (float)Decoder.Make(v, typeof(float));
	}

	public sealed class ProxyString : Variant
	{
		readonly string _value;
		public ProxyString(string value) { _value = value; }
		public override string ToString() => _value;
	}

	/// <summary>A number, kept as its JSON text and converted to the type asked for.</summary>
	public sealed class ProxyNumber : Variant
	{
		readonly string _text;
		public ProxyNumber(string text) { _text = text; }
		public override string ToString() => _text;
	}

	public sealed class ProxyBoolean : Variant
	{
		readonly bool _value;
		public ProxyBoolean(bool value) { _value = value; }
		public override string ToString() => _value ? "true" : "false";
	}

	public sealed class ProxyArray : Variant, IEnumerable<Variant>
	{
		readonly List<Variant> _items = new List<Variant>();
		internal void Add(Variant item) => _items.Add(item);
		public int Count => _items.Count;
		public override Variant this[int index] => _items[index];
		public IEnumerator<Variant> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public sealed class ProxyObject : Variant, IEnumerable<KeyValuePair<string, Variant>>
	{
		readonly Dictionary<string, Variant> _fields = new Dictionary<string, Variant>();
		internal void Set(string key, Variant value) => _fields[key] = value;
		public override Variant this[string key] => _fields[key];
		public bool TryGetValue(string key, out Variant value) => _fields.TryGetValue(key, out value);
		public IEnumerator<KeyValuePair<string, Variant>> GetEnumerator() => _fields.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
