/*
 * Builds the keyword trie. BuildTransitions inserts keywords character by character so that shared
 * prefixes share nodes, and marks each end node. FindFailures then sets failure links
 * breadth-first, one depth at a time, so every node's parent, and every shallower failure target,
 * is finished before the node itself. addKeywords decides whether the strings are stored or only
 * their lengths.
 */
using System.Collections.Generic;

namespace Assets.Model.Common.ProfanityFilter
{
	internal static class AcTree
	{
		public static AcTreeNode Build(IEnumerable<string> keywords, bool findFailures, bool addKeywords)
		{
			var root = BuildTransitions(keywords, addKeywords);
			if (findFailures)
				FindFailures(root);
			return root;
		}

		private static AcTreeNode BuildTransitions(IEnumerable<string> keywords, bool addKeywords)
		{
			// The root has no parent, and its character is never looked up.
			var root = new AcTreeNode(null, ' ');
			foreach (var keyword in keywords)
			{
				var ptr = root;
				foreach (var c in keyword)
				{
					var t = ptr.GetTransition(c);
					if (t == null)
					{
						t = new AcTreeNode(ptr, c);
						ptr.AddTransition(t);
					}

					ptr = t;
				}

				ptr.AddResult(keyword, addKeywords);
			}

			return root;
		}

		private static void FindFailures(AcTreeNode root)
		{
			var ptrs = new List<AcTreeNode>();

			// Depth-one nodes always fail to the root. Their children form the first level of the
			// walk.
			if (root.HasTransitions)
			{
				foreach (var node in root.Transitions)
				{
					node.Failure = root;
					if (node.HasTransitions)
					{
						foreach (var n in node.Transitions)
						{
							ptrs.Add(n);
						}
					}
				}
			}

			while (ptrs.Count != 0)
			{
				var set = new List<AcTreeNode>();
				foreach (var node in ptrs)
				{
					var failure = node.Parent.Failure;
					var p = node.Char;

					// Walks the parent's failure chain to the longest suffix that can continue
					// with p. The root's Failure is still null at this point, so the chain ends at
					// null instead of looping forever; this is why that link is only set on the
					// last line.
					while (failure != null && !failure.ContainsTransition(p))
						failure = failure.Failure;

					if (failure == null)
						node.Failure = root;
					else
					{
						node.Failure = failure.GetTransition(p);
						// Copies the keywords and the maximum length from the suffix node. For
						// example, with "he" and "she", the node for "she" fails to "he" and also
						// reports "he".
						node.AddResult(node.Failure);
					}

					if (node.HasTransitions)
					{
						foreach (var n in node.Transitions)
						{
							set.Add(n);
						}
					}
				}

				ptrs = set;
			}

			root.Failure = root;
		}
	}
}
