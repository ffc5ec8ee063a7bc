/*
 * Adjusts a grid's items-per-line limit to the size of a bound collection: Bind subscribes to its
 * change event, Unbind unsubscribes, and each change sets MaxPerLine before the base refresh.
 */
using Assets.ViewModel.Common.Contextes.Core;
namespace Assets.Views.NGUI.Controls
{
	#region Usings

	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.Views.Common.Binding.Core;
	using Assets.Views.Controls.Layouts;

	#endregion

	public class DrawingsGridModifier : NguiBinding
	{
		#region Constants and Fields

		private Collection _drawings;

		private GridLayout _gridLayout;

		#endregion

		#region Constructors and Destructors

		public DrawingsGridModifier()
		{
		}

		#endregion

		#region Methods

		protected override void Bind()
		{
			this._gridLayout = GetComponent<GridLayout>();
			this._drawings = this.FindCollection(this.Path) as Collection;

			if (this._drawings != null)
			{
				this._drawings.OnItemsChanged += this.OnChange;
			}
		}

		protected override void Unbind()
		{
			if (this._drawings != null)
			{
				this._drawings.OnItemsChanged -= this.OnChange;
			}
		}

		protected override void OnChange()
		{
			if (this._drawings == null)
			{
				return;
			}

			var itemCount = this._drawings.Count;
			if (itemCount % 4 == 0)
			{
				this._gridLayout.MaxPerLine = 4;
			}

			// Runs after the multiple-of-4 check, so counts divisible by both, such as 0, 12 or
			// 24, end at 3; 8 gives 4, and 10 keeps the previous value.
			if (itemCount % 6 == 0)
			{
				this._gridLayout.MaxPerLine = 3;
			}

			base.OnChange();
		}

		#endregion
	}
}
