// Stand-in for the third-party multiplayer client API: JSON to and from Hashtable/ArrayList.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace SmartFoxClientAPI
{
	internal static class Json
	{
		/// <summary>Objects become Hashtable, arrays ArrayList, numbers int, long or double.</summary>
		public static object Read(string text)
		{
			using (JsonDocument doc = JsonDocument.Parse(text)) return Convert(doc.RootElement);
		}

		private static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Hashtable h = new Hashtable();
					foreach (JsonProperty p in e.EnumerateObject()) h[p.Name] = Convert(p.Value);
					return h;
				case JsonValueKind.Array:
					ArrayList a = new ArrayList();
					foreach (JsonElement i in e.EnumerateArray()) a.Add(Convert(i));
					return a;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					int n; long l;
					string raw = e.GetRawText();
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
					{
						if (e.TryGetInt32(out n)) return n;
						if (e.TryGetInt64(out l)) return l;
					}
					return e.GetDouble();
				default: return null;
			}
		}

		public static string Write(object value)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms)) Write(w, value);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		private static void Write(Utf8JsonWriter w, object v)
		{
			if (v == null) w.WriteNullValue();
			else if (v is string) w.WriteStringValue((string)v);
			else if (v is bool) w.WriteBooleanValue((bool)v);
			else if (v is ulong) w.WriteNumberValue((ulong)v);
			else if (v is float || v is double || v is decimal) w.WriteNumberValue(System.Convert.ToDouble(v));
			else if (v is Enum || (Type.GetTypeCode(v.GetType()) >= TypeCode.SByte && Type.GetTypeCode(v.GetType()) <= TypeCode.UInt32) || v is long) w.WriteNumberValue(System.Convert.ToInt64(v));
			else if (v is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry d in (IDictionary)v) { w.WritePropertyName(d.Key.ToString()); Write(w, d.Value); }
				w.WriteEndObject();
			}
			else if (v is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object o in (IEnumerable)v) Write(w, o);
				w.WriteEndArray();
			}
			else w.WriteStringValue(v.ToString());
		}
	}
}
