/*
 * Masks blocked text with a stub character using three tries that hold only keyword lengths. Whole
 * words must start and end next to a non-letter or the text edge. Word starts only need the
 * boundary before them. Word parts match anywhere through failure links. Matching runs on a
 * lowercase copy, and the spans found there overwrite the original text by index, so the spans
 * line up only while lowercasing keeps the length.
 */
using System.Collections.Generic;
using System.Text;

namespace Assets.Model.Common.ProfanityFilter
{
	public class ProfanityFilter
	{
		private readonly AcTreeNode _rootWords;
		private readonly AcTreeNode _rootWordStarts;
		private readonly AcTreeNode _rootWordParts;

		public ProfanityFilter( IEnumerable<string> words, IEnumerable<string> wordStarts, IEnumerable<string> wordParts)
		{
			// Only the word-part tree needs failure links, because the other two scans restart at
			// the root on a mismatch.
			_rootWords = words == null ? null : AcTree.Build(words, false, false);
			_rootWordStarts = wordStarts == null ? null : AcTree.Build(wordStarts, false, false);
			_rootWordParts = wordParts == null ? null : AcTree.Build(wordParts, true, false);
		}

		public string Censor(string text, char stubChar = '*', int index = 0)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			var lower = text.ToLower();

			var words = FindWords(lower, index);
			var wordStart = FindWordStarts(lower, index);
			var wordParts = FindWordParts(lower, index);

			// FindWordParts returns an empty list rather than null, so this early return happens
			// only when no word-part list was given.
			if ((words == null) && (wordStart == null) && (wordParts == null))
				return text;

			var sb = new StringBuilder(text);

			HideResults(sb, words, stubChar);
			HideResults(sb, wordStart, stubChar);
			HideResults(sb, wordParts, stubChar);

			return sb.ToString();
		}

		private List<Result> FindWords(string text, int index)
		{
			return FindWordsImpl(text, index, _rootWords, true);
		}

		private List<Result> FindWordStarts(string text, int index)
		{
			return FindWordsImpl(text, index, _rootWordStarts, false);
		}

		/// <summary>
		/// There are no failure links here: a mismatch resets to the root and moves on without
		/// re-reading that character. For example, with the word "ab" in "ab c", the space at index
		/// 2 ends the match and adds span 0–2.
		/// </summary>
		private static List<Result> FindWordsImpl(string text, int index, AcTreeNode root, bool checkEndOfWord)
		{
			if (root == null)
				return null;
			
			List<Result> result = null;

			var ptr = root;
			while (index < text.Length)
			{
				if (ptr == root)
				{
					// Inside a word the walk stays on the root, so matches cannot begin mid-word.
					if ((index == 0) || IsWordSeparator(text[index - 1]))
					{
						ptr = ptr.GetTransition(text[index]) ?? root;
					}
				}
				else
				{
					var transition = ptr.GetTransition(text[index]);
					if (transition != null)
					{
						ptr = transition;
					}
					else
					{
						// Whole words also need a separator after the last letter; word starts are
						// reported here regardless.
						if (!checkEndOfWord || IsWordSeparator(text[index]))
							AddResult(ref result, ptr, index);

						ptr = root;
					}
				}

				// Word starts count as soon as they are reached, even if a longer path is then walked.
				if (!checkEndOfWord)
					AddResult(ref result, ptr, index + 1);

				index++;
			}

			// The end of the text counts as a word end for the last node reached.
			AddResult(ref result, ptr, index);

			return result;
		}

		/// <summary>
		/// Reports only the longest part ending at each position, so overlapping parts each add
		/// their own span. For example, "ab" in "xaby" reaches length 2 at index 2 and adds start
		/// 1, length 2.
		/// </summary>
		private List<Result> FindWordParts(string text, int index)
		{
			var root = _rootWordParts;
			if (root == null)
				return null;

			var result = new List<Result>();

			var ptr = root;
			while (index < text.Length)
			{
				AcTreeNode tmp = null;
				while (tmp == null)
				{
					tmp = ptr.GetTransition(text[index]);
					
					if (ptr == root) 
						break;

					if (tmp == null) 
						ptr = ptr.Failure;
				}

				ptr = tmp ?? ptr;

				var length = ptr.MaxKeywordLength;
				if (length > 0)
					result.Add(new Result(index - length + 1, length));

				index++;
			}
			
			return result;
		}
		
		private static bool IsWordSeparator(char c)
		{
			return !char.IsLetter(c);
		}

		/// <summary>
		/// index is the exclusive end of the match, so the start is index − length.
		/// </summary>
		private static void AddResult(ref List<Result> results, AcTreeNode ptr, int index)
		{
			var length = ptr.MaxKeywordLength;
			if (length == 0)
				return;

			if (results == null)
				results = new List<Result>();

			results.Add(new Result(index - length, length));
		}

		/// <summary>
		/// Spans from different lists may overlap; stubbing a character twice leaves the same
		/// result.
		/// </summary>
		private static void HideResults(StringBuilder text, List<Result> results, char stubChar)
		{
			if (results == null)
				return;

			for (var i = 0; i < results.Count; i++)
			{
				var result = results[i];
				for (var j = result.Index; j < result.Index2; j++)
				{
					text[j] = stubChar;
				}
			}
		}

		private struct Result
		{
			public readonly int Index;
			/// <summary>
			/// Index2 is the exclusive end.
			/// </summary>
			public readonly int Index2;

			public Result(int index, int length)
			{
				Index = index;
				Index2 = index + length;
			}
		}
	}
}
