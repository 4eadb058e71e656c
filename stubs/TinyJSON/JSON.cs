// Small working replacement for TinyJSON, written for this project from its callers in src/: loading JSON into Variants,
// making objects from them by reflection, and dumping objects back to JSON. Parsing and writing use System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace TinyJSON
{
	public static class JSON
	{
		/// <summary>The types that "@type" hints named so far, by name; cleared when the mods are loaded again.</summary>
		public static readonly Dictionary<string, Type> Decodes = new Dictionary<string, Type>();

		static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		/// <summary>Parses a document; an empty one gives null, a malformed one throws a JsonException.</summary>
		public static Variant Load(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) return null;
			using var doc = JsonDocument.Parse(json, ReadOptions);
			return ToVariant(doc.RootElement);
		}

		static Variant ToVariant(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new ProxyObject();
					foreach (var p in e.EnumerateObject()) obj.Set(p.Name, ToVariant(p.Value));
					return obj;
				case JsonValueKind.Array:
					var arr = new ProxyArray();
					foreach (var item in e.EnumerateArray()) arr.Add(ToVariant(item));
					return arr;
				case JsonValueKind.String: return new ProxyString(e.GetString());
				case JsonValueKind.Number: return new ProxyNumber(e.GetRawText());
				case JsonValueKind.True: return new ProxyBoolean(true);
				case JsonValueKind.False: return new ProxyBoolean(false);
				default: return null;
			}
		}

		public static string Dump(object data, EncodeOptions options = EncodeOptions.None)
		{
			var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = options.HasFlag(EncodeOptions.PrettyPrint), Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(w, data, data?.GetType(), !options.HasFlag(EncodeOptions.NoTypeHints));
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static void Write(Utf8JsonWriter w, object value, Type declared, bool hints)
		{
			switch (value)
			{
				case null: w.WriteNullValue(); return;
				case string or char or Enum: w.WriteStringValue(value.ToString()); return;
				case bool b: w.WriteBooleanValue(b); return;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry e in dict)
					{
						w.WritePropertyName(e.Key.ToString());
						Write(w, e.Value, ElementType(dict.GetType()), hints);
					}
					w.WriteEndObject();
					return;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (var item in list) Write(w, item, ElementType(list.GetType()), hints);
					w.WriteEndArray();
					return;
			}
			var type = value.GetType();
			if (type.IsPrimitive || value is decimal)
			{
				w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
				return;
			}
			w.WriteStartObject();
			if (hints && type != declared) w.WriteString("@type", type.FullName);
			foreach (var f in DataFields(type))
			{
				w.WritePropertyName(f.Name);
				Write(w, f.GetValue(value), f.FieldType, hints);
			}
			w.WriteEndObject();
		}

		static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments().Last() : typeof(object);

		public static void SupportTypeForAOT<T>() { }

		/// <summary>Public instance fields and [Include] ones, without [Exclude] ones, of a type and its bases.</summary>
		internal static IEnumerable<FieldInfo> DataFields(Type t) => t == null || t == typeof(object) ? Enumerable.Empty<FieldInfo>()
			: DataFields(t.BaseType).Concat(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Where(f => (f.IsPublic || f.IsDefined(typeof(Include), false)) && !f.IsDefined(typeof(Exclude), false)));

		internal static Type FindType(string name)
		{
			if (!Decodes.TryGetValue(name, out var type))
			{
				type = Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
					?? throw new TypeLoadException("Unknown type in \"@type\": " + name);
				Decodes[name] = type;
			}
			return type;
		}
	}

	static class Decoder
	{
		internal static object Make(Variant v, Type type)
		{
			if (v == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsInstanceOfType(v)) return v;
			if (type.IsEnum)
				return v is ProxyNumber ? Enum.ToObject(type, long.Parse(v.ToString(), CultureInfo.InvariantCulture)) : Enum.Parse(type, v.ToString(), true);
			if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
			{
				if (v is ProxyObject || v is ProxyArray) throw new InvalidCastException($"Cannot make {type} from a JSON {v.GetType().Name}");
				return Convert.ChangeType(v.ToString(), type, CultureInfo.InvariantCulture);
			}
			if (type.IsArray)
			{
				var items = (ProxyArray)v;
				var array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(Make(items[i], type.GetElementType()), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (ProxyArray)v) list.Add(Make(item, type.GetGenericArguments()[0]));
				return list;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var dict = (IDictionary)Activator.CreateInstance(type);
				var args = type.GetGenericArguments();
				foreach (var pair in (ProxyObject)v) dict[Make(new ProxyString(pair.Key), args[0])] = Make(pair.Value, args[1]);
				return dict;
			}
			var obj = (ProxyObject)v;
			if (obj.TryGetValue("@type", out var hint)) type = JSON.FindType(hint.ToString());
			var result = Activator.CreateInstance(type, true);
			foreach (var f in JSON.DataFields(type))
				if (obj.TryGetValue(f.Name, out var fieldValue)) f.SetValue(result, Make(fieldValue, f.FieldType));
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.IsDefined(typeof(AfterDecode), false)) m.Invoke(result, null);
			return result;
		}
	}
}
