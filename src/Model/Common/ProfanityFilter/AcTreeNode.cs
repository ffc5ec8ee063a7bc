/*
 * Represents one trie node: its character, its parent, children keyed by character, a failure
 * link, and the keywords ending here with their maximum length. The child map and the keyword list
 * are created only when first needed, so HasTransitions and HasKeywords test for null rather than
 * for a count.
 */
using System.Collections.Generic;

namespace Assets.Model.Common.ProfanityFilter
{
	internal class AcTreeNode
	{
		public char Char { get; private set; }

		public AcTreeNode Parent { get; private set; }

		private Dictionary<char, AcTreeNode> _transitions;

		public bool HasTransitions
		{
			get { return _transitions != null; }
		}

		/// <summary>
		/// Throws when the node has no children, so callers check HasTransitions first.
		/// </summary>
		public Dictionary<char, AcTreeNode>.ValueCollection Transitions
		{
			get { return _transitions.Values; }
		}

		public AcTreeNode Failure;

		/// <summary>
		/// A value of 0 means no keyword ends here. ProfanityFilter relies on this length alone
		/// because its trees store no strings.
		/// </summary>
		public int MaxKeywordLength { get; private set; }

		private List<string> _keywords;

		public bool HasKeywords
		{
			get { return _keywords != null; }
		}

		public IEnumerable<string> Keywords
		{
			get { return _keywords; }
		}
		
		public AcTreeNode(AcTreeNode parent, char c)
		{
			Char = c;
			Parent = parent;
		}

		public void AddTransition(AcTreeNode node)
		{
			if (_transitions == null)
				_transitions = new Dictionary<char, AcTreeNode>();
			// Dictionary.Add throws on a duplicate character; BuildTransitions calls this only
			// after GetTransition has returned null.
			_transitions.Add(node.Char, node);
		}

		public AcTreeNode GetTransition(char c)
		{
			if (_transitions == null)
				return null;

			AcTreeNode result;
			return _transitions.TryGetValue(c, out result) ? result : null;
		}

		public bool ContainsTransition(char c)
		{
			return _transitions != null && _transitions.ContainsKey(c);
		}

		/// <summary>
		/// The merge takes the larger length even when the other node stores no strings, and it
		/// skips duplicate keywords.
		/// </summary>
		public void AddResult(AcTreeNode node)
		{
			if (MaxKeywordLength < node.MaxKeywordLength)
				MaxKeywordLength = node.MaxKeywordLength;

			if (node._keywords == null)
				return;

			if (_keywords == null)
				_keywords = new List<string>();

			foreach (var keyword in node._keywords)
				if (!_keywords.Contains(keyword))
					_keywords.Add(keyword);
		}

		/// <summary>
		/// The length is always recorded, but the string only when addKeyword is true; a keyword
		/// listed twice is stored once.
		/// </summary>
		public void AddResult(string result, bool addKeyword)
		{
			if (MaxKeywordLength < result.Length)
				MaxKeywordLength = result.Length;

			if (!addKeyword)
				return;

			if (_keywords == null)
				_keywords = new List<string>();
			else if (_keywords.Contains(result))
				return;

			_keywords.Add(result);
		}
	}
}
