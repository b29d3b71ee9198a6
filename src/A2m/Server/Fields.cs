/*
 * Reads typed values from server answer dictionaries, tolerating a null dictionary and a missing
 * or null field by returning the given default. Scalars are converted with the invariant culture.
 * The list readers return an empty list when the field is missing or not a list, so callers can
 * loop without checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Reads the fields of an answer (numbers arrive as int, long or double).
	internal static class Fields
	{
		/// <summary>
		/// True only when the key holds a non-null value.
		/// </summary>
		public static bool Has(IDictionary d, string key) { return d != null && d[key] != null; }

		public static string Str(IDictionary d, string key, string def = "")
		{
			object v = d != null ? d[key] : null;
			return v == null ? def : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public static int Int(IDictionary d, string key, int def = 0)
		{
			object v = d != null ? d[key] : null;
			if (v == null) return def;
			// Strings parse as integers, falling back to the default on bad text; booleans give 1
			// or 0; other types go through Convert.ToInt32, which rounds 2.5 to 2 and throws on
			// overflow.
			if (v is string) { int r; return int.TryParse((string)v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : def; }
			if (v is bool) return (bool)v ? 1 : 0;
			return Convert.ToInt32(v, CultureInfo.InvariantCulture);
		}

		public static long Long(IDictionary d, string key, long def = 0)
		{
			object v = d != null ? d[key] : null;
			return v == null ? def : Convert.ToInt64(v, CultureInfo.InvariantCulture);
		}

		public static float Float(IDictionary d, string key, float def = 0f)
		{
			object v = d != null ? d[key] : null;
			return v == null ? def : Convert.ToSingle(v, CultureInfo.InvariantCulture);
		}

		public static bool Bool(IDictionary d, string key, bool def = false)
		{
			object v = d != null ? d[key] : null;
			if (v == null) return def;
			if (v is bool) return (bool)v;
			// Strings count as true only for "true" in any case or "1"; numbers are true when
			// non-zero.
			if (v is string) return ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase) || (string)v == "1";
			return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
		}

		public static T Enum<T>(IDictionary d, string key, T def = default(T)) where T : struct
		{
			object v = d != null ? d[key] : null;
			if (v == null) return def;
			T r;
			// Names match case-insensitively; anything else must convert to an int, and values
			// outside the enum are kept as they are.
			if (v is string && System.Enum.TryParse((string)v, true, out r)) return r;
			return (T)System.Enum.ToObject(typeof(T), Convert.ToInt32(v, CultureInfo.InvariantCulture));
		}

		public static IDictionary Obj(IDictionary d, string key)
		{
			return d != null ? d[key] as IDictionary : null;
		}

		public static IList List(IDictionary d, string key)
		{
			IList l = d != null ? d[key] as IList : null;
			return l ?? new ArrayList();
		}

		public static List<IDictionary> Objs(IDictionary d, string key)
		{
			List<IDictionary> r = new List<IDictionary>();
			// Elements that are not dictionaries are dropped.
			foreach (object o in List(d, key)) { if (o is IDictionary) r.Add((IDictionary)o); }
			return r;
		}

		public static List<int> Ints(IDictionary d, string key)
		{
			List<int> r = new List<int>();
			// Each element must convert to an int, or the whole call throws.
			foreach (object o in List(d, key)) r.Add(Convert.ToInt32(o, CultureInfo.InvariantCulture));
			return r;
		}

		public static List<string> Strs(IDictionary d, string key)
		{
			List<string> r = new List<string>();
			foreach (object o in List(d, key)) r.Add(Convert.ToString(o, CultureInfo.InvariantCulture));
			return r;
		}

		public static string Error(IDictionary d)
		{
			return Str(d, "error");
		}
	}
}
