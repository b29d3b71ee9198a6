/*
 * Keeps an avatar's looks as two maps keyed by CustomDataProperties, one holding an int per part
 * and one an RGB colour per part, and converts them to and from server dictionaries. The
 * dictionary constructor turns each key into a part number through Part. ToData writes the keys
 * back as invariant decimal strings and the colours as lists of doubles. Reads of a missing part
 * fall back to 0 or white.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace A2m.Server
{
	// An avatar's looks: a value (shape index) and a colour for each part.
	// Sent and received as {props:{<part>:i}, colors:{<part>:[r,g,b]}} with the part's number as key.
	public class CharacterCustomData
	{
		public class Color
		{
			public float Red;
			public float Green;
			public float Blue;

			public Color(float red, float green, float blue)
			{
				Red = red;
				Green = green;
				Blue = blue;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", Red, Green, Blue);
			}
		}

		public readonly Dictionary<CustomDataProperties, int> Properties = new Dictionary<CustomDataProperties, int>();
		public readonly Dictionary<CustomDataProperties, Color> Colors = new Dictionary<CustomDataProperties, Color>();

		public CharacterCustomData()
		{
		}

		/// <summary>
		/// Each colour is copied into a new Color, so changing a colour's fields on the copy never
		/// reaches the original, and the reverse holds too; the ints are copied by value.
		/// </summary>
		public CharacterCustomData(CharacterCustomData other)
		{
			foreach (KeyValuePair<CustomDataProperties, int> p in other.Properties) Properties[p.Key] = p.Value;
			foreach (KeyValuePair<CustomDataProperties, Color> c in other.Colors) Colors[c.Key] = new Color(c.Value.Red, c.Value.Green, c.Value.Blue);
		}

		internal CharacterCustomData(IDictionary d)
		{
			IDictionary props = Fields.Obj(d, "props");
			if (props != null)
			{
				// A key such as "1" becomes part 1 through Part, and its value is read with
				// Fields.Int under the key's string form.
				foreach (DictionaryEntry e in props) Properties[Part(e.Key)] = Fields.Int(props, Convert.ToString(e.Key));
			}
			IDictionary colors = Fields.Obj(d, "colors");
			if (colors != null)
			{
				foreach (DictionaryEntry e in colors)
				{
					IList c = e.Value as IList;
					// An entry that is not a list, or has fewer than three items, is skipped;
					// items after the third are ignored.
					if (c != null && c.Count >= 3)
					{
						Colors[Part(e.Key)] = new Color(Convert.ToSingle(c[0], CultureInfo.InvariantCulture), Convert.ToSingle(c[1], CultureInfo.InvariantCulture), Convert.ToSingle(c[2], CultureInfo.InvariantCulture));
					}
				}
			}
		}

		private static CustomDataProperties Part(object key)
		{
			// A key that is not numeric makes Convert.ToInt32 throw. A number that matches no
			// named member is still cast and kept as it is.
			return (CustomDataProperties)Convert.ToInt32(key, CultureInfo.InvariantCulture);
		}

		public void addValue(CustomDataProperties property, int value)
		{
			// A part that is already set is overwritten, so the last call wins.
			Properties[property] = value;
		}

		public void addColor(CustomDataProperties property, Color color)
		{
			Colors[property] = color;
		}

		public int GetValue(CustomDataProperties property)
		{
			int value;
			// A part that was never set reads as 0.
			return Properties.TryGetValue(property, out value) ? value : 0;
		}

		// A part without a colour is drawn untinted (white).
		public Color GetColor(CustomDataProperties property)
		{
			Color color;
			return Colors.TryGetValue(property, out color) ? color : new Color(1f, 1f, 1f);
		}

		internal SmartFoxClientAPI.Data.Hashtable ToData()
		{
			SmartFoxClientAPI.Data.Hashtable props = new SmartFoxClientAPI.Data.Hashtable();
			foreach (KeyValuePair<CustomDataProperties, int> p in Properties) props[((int)p.Key).ToString(CultureInfo.InvariantCulture)] = p.Value;
			SmartFoxClientAPI.Data.Hashtable colors = new SmartFoxClientAPI.Data.Hashtable();
			foreach (KeyValuePair<CustomDataProperties, Color> c in Colors)
			{
				// For example, part 3 with colour (1, 0.5, 0) is written as colors["3"] = [1.0,
				// 0.5, 0.0], with each float widened to double.
				colors[((int)c.Key).ToString(CultureInfo.InvariantCulture)] = new ArrayList { (double)c.Value.Red, (double)c.Value.Green, (double)c.Value.Blue };
			}
			SmartFoxClientAPI.Data.Hashtable data = new SmartFoxClientAPI.Data.Hashtable();
			data["props"] = props;
			data["colors"] = colors;
			return data;
		}
	}
}
