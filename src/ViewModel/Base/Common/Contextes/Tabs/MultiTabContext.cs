using System;
using System.Linq;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
	/// <summary>
	/// A tab made of sub-tabs, one per GroupLink; a category selects the sub-tab whose group
	/// holds it. SelectedIndex is the shown sub-tab, SelectTab is the command its buttons send.
	/// </summary>
	public abstract class MultiTabContext<T> : RefreshableContext, ITabContext<T> where T : IConvertible
	{
		public class GroupLink
		{
			public readonly T[] Categories;

			public GroupLink(params T[] categories)
			{
				Categories = categories;
			}
		}

		public readonly IntProperty SelectedIndex = new IntProperty();

		public event Action<T> DataChangedByUser;

		private readonly GroupLink[] _links;
		private T _data;

		protected MultiTabContext(params GroupLink[] links)
		{
			_links = links;
			_data = links[0].Categories[0];
		}

		public virtual T Data
		{
			get { return _data; }
		}

		public virtual bool TrySetData(T cat)
		{
			var index = Array.FindIndex(_links, link => link.Categories.Contains(cat));
			if (index < 0) return false;
			_data = cat;
			SelectedIndex.Set(index);
			return true;
		}

		public void SelectTab(object index)
		{
			var i = Convert.ToInt32(index);
			if (i < 0 || i >= _links.Length || i == SelectedIndex.Value) return;
			if (!TrySetData(_links[i].Categories[0])) return;
			if (DataChangedByUser != null)
				DataChangedByUser(Data);
		}
	}
}
