/*
 * Keeps one static registry per entry type, keyed by each entry's GetName(). Every public static
 * method forwards to that single instance, so loaders add entries and other code looks them up by
 * name.
 */
using System;
using System.Collections.Generic;

namespace Alsatix.Monocles
{
	public class Catalog<T> where T : ICatalogEntry
	{
		private readonly Dictionary<string, T> _entries = new Dictionary<string, T> ();
		private static readonly Catalog<T> _instance = new Catalog<T> ();

		public static T GetEntryByName(string name)
		{
			return _instance.GetEntry (name);
		}

		public static bool ContainsKey(string key)
		{
			return _instance._entries.ContainsKey (key);
		}

		/// <summary>
		/// An entry whose name is already present replaces the old one, so the last file loaded
		/// wins; a null name throws from the dictionary.
		/// </summary>
		public static void Add(T toAdd)
		{
			_instance.AddEntry (toAdd);
		}

		public static void Clear()
		{
			_instance._entries.Clear ();
		}

		public static List<T> GetAllEntries()
		{
			return _instance.GetEntries ();
		}

		public static List<T> GetEntriesWithFilter(Func<T, bool> filter)
		{
			return _instance.GetSetWithFilter (filter);
		}

		private void AddEntry(T toAdd)
		{
			if (_entries.ContainsKey (toAdd.GetName ())) {
				_entries.Remove (toAdd.GetName ());
			}
			_entries.Add (toAdd.GetName (), toAdd);
		}

		/// <summary>
		/// A missing name gives default(T), which is null for reference types, rather than throwing
		/// an exception.
		/// </summary>
		private T GetEntry(string name)
		{
			if (_entries.ContainsKey (name)) {
				return _entries [name];
			}

			return default(T);
		}

		/// <summary>
		/// Returns a new list, so callers can change it without touching the registry.
		/// </summary>
		private List<T> GetEntries()
		{
			var values = new List<T> ();
			values.AddRange (_entries.Values); 
			return values;
		}

		private List<T> GetSetWithFilter(Func<T, bool> predicate)
		{
			var list = new List<T> ();
			foreach (var entry in _entries) {
				if (predicate (entry.Value)) {
					list.Add (entry.Value);
				}
			}

			return list;
		}


	}
}
