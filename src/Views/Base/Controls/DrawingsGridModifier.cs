/*
 * Sets a GridLayout's items-per-line from the size of a bound collection and re-evaluates it each
 * time the collection's items change. It subscribes in Bind and unsubscribes in Unbind.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls.Layouts;

namespace Assets.Views.Base.Controls
{
	public class DrawingsGridModifier : NguiBinding
	{
		private GridLayout _gridLayout;
		private Collection _drawings;

		protected override void Bind()
		{
			_gridLayout = GetComponent<GridLayout>();
			_drawings = FindCollection(Path) as Collection;
			if (_drawings != null)
			{
				_drawings.OnItemsChanged += OnChange;
			}
		}

		protected override void Unbind()
		{
			if (_drawings != null)
			{
				_drawings.OnItemsChanged -= OnChange;
			}
		}

		protected override void OnChange()
		{
			if (_drawings == null)
			{
				return;
			}
			var count = _drawings.Count;
			// The two checks run in order, so a count divisible by both, such as 12 or 0, ends
			// with 3 per line. A count divisible by neither, such as 7, keeps the previous value.
			if(count % 4 == 0)
				_gridLayout.MaxPerLine = 4;
			if (count % 6 == 0)
				_gridLayout.MaxPerLine = 3;

			base.OnChange();
		}
	}
}
