// Stand-in for NGUI's Localization: the current language's strings by key.
using System.Collections.Generic;

public static class Localization
{
	static Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	/// <summary>Makes dictionary the table of the named language; the instance itself is kept.</summary>
	public static void Set(string languageName, Dictionary<string, string> dictionary)
	{
		mDictionary = dictionary ?? new Dictionary<string, string>();
	}

	/// <summary>The string for key, or the key itself when the table has none.</summary>
	public static string Get(string key)
	{
		string val;
		return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}

	public static string Format(string key, params object[] parameters)
	{
		return string.Format(Get(key), parameters);
	}
}
