/*
 * Icon binding whose sprite-name template is "t_{0}", set before the base awake logic runs.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
	[AddComponentMenu("Braredex/Bindings/Game/Technology Icon Binding")]
	public class TechnologyIconBinding : BaseContentIconBinding
	{
		protected override void OnAwake()
		{
			Template = "t_{0}";
			base.OnAwake();
		}
	}
}
