// Stand-in for NGUI's ByteReader: reads "key = value" lines of a text asset into a dictionary.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ByteReader
{
	readonly string mText;

	public ByteReader(TextAsset asset)
	{
		mText = asset != null ? asset.text : null;
	}

	/// <summary>
	/// One entry a line, "key = value"; blank lines and lines starting with "//" are skipped, and
	/// "\n" in a value becomes a line break. Null when there is no text.
	/// </summary>
	public Dictionary<string, string> ReadDictionary()
	{
		if (mText == null) return null;
		var dict = new Dictionary<string, string>();
		using (var reader = new StringReader(mText))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.StartsWith("//")) continue;
				int eq = line.IndexOf('=');
				if (eq < 1) continue;
				var key = line.Substring(0, eq).Trim();
				if (key.Length == 0) continue;
				dict[key] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
			}
		}
		return dict;
	}
}
