/*
 * Re-anchors TargetRect on each reported change, or the UIRect on this object if none was assigned
 * at start.
 */
using Assets.Views.Common.BindingListeners;

namespace Assets.Views.Common.BindingListeners
{
	public class WidgetResetListener : BaseBindingListener
	{
		public UIRect TargetRect; 
		
		protected override void OnStart()
		{
			if(!TargetRect)
				TargetRect = GetComponent<UIRect>();
		}
		
		protected override void OnChange()
		{
			if(TargetRect)
				TargetRect.ResetAndUpdateAnchors();
		}
	}
}
