/*
 * Page for the building info form, exposing its build, boost and close button widgets as Inspector
 * fields.
 */
using Assets.ViewModel;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Views.Common;
using UnityEngine;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
	public class BuildingInfoForm : Page<BuildingInfoContext>
	{
		public UIWidget BuildButton;
		public UIWidget BoostButton;
		public UIWidget CloseButton;

		public override FormType Type
		{
			get { return FormType.BuildingInfoForm; }
		}
	}
}
