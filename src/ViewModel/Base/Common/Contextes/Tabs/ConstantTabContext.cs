using System;
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
	/// <summary>
	/// A tab that stands for one fixed category: it accepts only that category.
	/// </summary>
	public abstract class ConstantTabContext<T> : RefreshableContext, ITabContext<T> where T : IConvertible
	{
		public event Action<T> DataChangedByUser;

		public abstract T Data { get; }

		public virtual bool TrySetData(T cat)
		{
			return EqualityComparer<T>.Default.Equals(cat, Data);
		}

		protected void OnDataChangedByUser(T cat)
		{
			if (DataChangedByUser != null)
				DataChangedByUser(cat);
		}
	}
}
