/*
 * Drives a description tooltip popup: the description goes into a bindable text property, while
 * offset, widget, lifetime and depth are passed through read-only from the current state for the
 * view to place and time the popup.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	public class ItemDescriptionPopupContext : PopupContext<ItemDescriptionPopupContext.State>
	{	
		public class State
		{			
			public string Description;
			public int HorisontalOffset;
			public UIWidget Widget;
			public float LifeTime;		
			public int Depth;
		}

		public readonly StringProperty Text = new StringProperty();
		
		public int HorisontalOffset
		{
			get { return CurrentState.HorisontalOffset; }
		}

		public UIWidget Widget
		{
			get { return CurrentState.Widget; }
		}

		public float LifeTime
		{
			get { return CurrentState.LifeTime; }
		}

		public int Depth
		{
			get { return CurrentState.Depth; }
		}

		protected override void Set()
		{			
			Text.Set(CurrentState.Description);
		}

		public void OnClose()
		{
			Close(false);
		}	
	}
}
