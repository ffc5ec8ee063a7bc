/*
 * Declares an empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour of
 * its own.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.Views.Common.Binding.Commands;
using Assets.Views.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Base.Forms;
using UnityEngine;
using AppView = Assets.Views.AppView;


namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardSelector: MonoBehaviour
	{

	}
}
