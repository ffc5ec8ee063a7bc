/*
 * Form view over UnitShopContext that only reports FormType.UnitShopForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
	public class UnitShopForm: Form<UnitShopContext>
	{
		public override FormType Type
		{
			get { return FormType.UnitShopForm; }
		}

	}
}
