/*
 * Reads a typed value from a string-keyed dictionary and returns def when the dictionary or the
 * key is missing.
 */
using System;
using System.Collections.Generic;

public static class SerializeHelper<T>
{
	public static T TryDeserialize(Dictionary<string, object> data, string key, T def)
	{
		if (data != null)
		{
			object value = null;
			if (data.TryGetValue(key, out value))
			{
				if (typeof(T).IsEnum)
				{
					// Enums are stored as names; a non-string value or an unknown name throws
					// instead of giving def.
					T val = (T)Enum.Parse(typeof(T), (string)value);
					if (val != null)
					{
						return val;
					}
				}
				else
				{
					if (!typeof(T).IsArray)
					{
						// Converts the stored value to the requested type, so a stored long 3 read
						// as int gives 3.
						return (T)Convert.ChangeType(value, typeof(T));
					}
					// Arrays are cast directly, without conversion.
					T val2 = (T)value;
					if (val2 != null)
					{
						return val2;
					}
				}
			}
		}
		return def;
	}
}
