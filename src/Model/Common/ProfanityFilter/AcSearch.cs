/*
 * Finds keywords in text with an Aho–Corasick automaton, scanning the text in one pass. Each
 * character advances the current trie node through Transite, which follows failure links on a
 * mismatch. A node's keyword list holds every keyword that ends at that character, including
 * suffix keywords merged while the tree was built. A match therefore starts at index − keyword
 * length + 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Common.ProfanityFilter
{
	public struct AcSearchResult
	{
		public readonly int Index;
		public readonly string Keyword;
		
		public AcSearchResult(int index, string keyword)
		{
			Index = index;
			Keyword = keyword;
		}

		/// <summary>
		/// An Index of -1 marks that no match was found.
		/// </summary>
		public static AcSearchResult Empty = new AcSearchResult(-1, string.Empty);
	}

	public class AcSearch
	{
		private readonly AcTreeNode _root;

		public AcSearch(IEnumerable<string> keywords)
		{
			_root = AcTree.Build(keywords, true, true);
		}

		public List<AcSearchResult> FindAll(string text, int index = 0)
		{
			var list = new List<AcSearchResult>();

			var ptr = _root;
			while (index < text.Length)
			{
				ptr = Transite(ptr, text[index]);
				
				if (ptr.HasKeywords)
				{
					// For example, "bad" ending at index 5 is reported as starting at index 3.
					// Overlapping keywords are all listed.
					list.AddRange(ptr.Keywords.Select(w => new AcSearchResult(index - w.Length + 1, w)));
				}

				index++;
			}
			
			return list;
		}

		public AcSearchResult FindFirst(string text, int index = 0)
		{
			var ptr = _root;
			for (; index < text.Length; index++)
			{
				ptr = Transite(ptr, text[index]);
				if (ptr.HasKeywords)
				{
					// Returns a keyword with the earliest end position; if several end at the same
					// character, it returns the first one in that node's list.
					var w = ptr.Keywords.First();
					return new AcSearchResult(index - w.Length + 1, w);
				}
			}

			return AcSearchResult.Empty;
		}

		public bool ContainsAny(string text, int index = 0)
		{
			var ptr = _root;
			for (; index < text.Length; index++)
			{
				ptr = Transite(ptr, text[index]);
				if (ptr.HasKeywords)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Falls back through failure links until some node has a transition for ch. At the root it
		/// stops, and the walk stays on the root when the root has no such transition either.
		/// </summary>
		private AcTreeNode Transite(AcTreeNode ptr, char ch)
		{
			AcTreeNode result = null;
			while (result == null)
			{
				result = ptr.GetTransition(ch);

				if (ptr == _root)
					break;

				if (result == null) 
					ptr = ptr.Failure;
			}

			return result ?? ptr;
		}
	}
}
