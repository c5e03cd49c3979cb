// Stand-in for the Unity engine's ColorUtility: parses HTML colour strings (#RGB, #RGBA, #RRGGBB, #RRGGBBAA, colour names).
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString))
				return false;
			string s = htmlString.Trim();
			if (s[0] != '#')
				return TryParseName(s.ToLowerInvariant(), out color);
			string hex = s.Substring(1);
			uint value;
			if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
				return false;
			switch (hex.Length)
			{
				case 3:
					color = new Color(Nibble(value >> 8), Nibble(value >> 4), Nibble(value), 1f);
					return true;
				case 4:
					color = new Color(Nibble(value >> 12), Nibble(value >> 8), Nibble(value >> 4), Nibble(value));
					return true;
				case 6:
					color = new Color32((byte)(value >> 16), (byte)(value >> 8), (byte)value, 255);
					return true;
				case 8:
					color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
					return true;
				default:
					return false;
			}
		}

		static float Nibble(uint value)
		{
			return (value & 0xF) * 17 / 255f;
		}

		static bool TryParseName(string name, out Color color)
		{
			uint rgb;
			switch (name)
			{
				case "red": rgb = 0xFF0000; break;
				case "cyan": case "aqua": rgb = 0x00FFFF; break;
				case "blue": rgb = 0x0000FF; break;
				case "darkblue": rgb = 0x0000A0; break;
				case "lightblue": rgb = 0xADD8E6; break;
				case "purple": rgb = 0x800080; break;
				case "yellow": rgb = 0xFFFF00; break;
				case "lime": rgb = 0x00FF00; break;
				case "fuchsia": case "magenta": rgb = 0xFF00FF; break;
				case "white": rgb = 0xFFFFFF; break;
				case "silver": rgb = 0xC0C0C0; break;
				case "grey": case "gray": rgb = 0x808080; break;
				case "black": rgb = 0x000000; break;
				case "orange": rgb = 0xFFA500; break;
				case "brown": rgb = 0xA52A2A; break;
				case "maroon": rgb = 0x800000; break;
				case "green": rgb = 0x008000; break;
				case "olive": rgb = 0x808000; break;
				case "navy": rgb = 0x000080; break;
				case "teal": rgb = 0x008080; break;
				default:
					color = new Color(0f, 0f, 0f, 1f);
					return false;
			}
			color = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
			return true;
		}
	}
}
