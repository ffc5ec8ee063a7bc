/*
 * A string-keyed dictionary of objects whose Append methods copy every entry from another
 * dictionary, plain or typed. Add throws on a duplicate key, so entries copied before the
 * duplicate stay.
 */
using System.Collections.Generic;

namespace Assets.XCodeEditor
{
	public class PBXDictionary : Dictionary<string, object>
	{
		public PBXDictionary() : base()
		{
		}

		public void Append( PBXDictionary dictionary )
		{
			foreach (KeyValuePair<string, object> item in dictionary)
			{
				Add(item.Key, item.Value);
			}
		}

		public void Append<T>(PBXDictionary<T> dictionary) where T : PBXObject
		{
			foreach (KeyValuePair<string, T> item in dictionary)
			{
				Add(item.Key, item.Value);
			}
		}
	}
}
