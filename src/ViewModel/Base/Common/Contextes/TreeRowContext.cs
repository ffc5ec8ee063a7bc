using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes
{
	/// <summary>
	/// One row of a three-column tree grid; the cells are indexed by column from 0.
	/// </summary>
	public class TreeRowContext<T> : SimpleContext, IEnumerable<T> where T : Context
	{
		public readonly VariableContext<T> First;
		public readonly VariableContext<T> Second;
		public readonly VariableContext<T> Third;

		public TreeRowContext(T first, T second, T third)
		{
			First = new VariableContext<T>(first);
			Second = new VariableContext<T>(second);
			Third = new VariableContext<T>(third);
		}

		public T this[int column]
		{
			get
			{
				switch (column)
				{
					case 0: return First.Value;
					case 1: return Second.Value;
					case 2: return Third.Value;
				}
				return null;
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			yield return First.Value;
			yield return Second.Value;
			yield return Third.Value;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
