/*
 * Plain data passed to WizardPopup.TryOpen: where to highlight, inside which widget, at what
 * scale, and what to call on click.
 */
using System;
using Assets.Views.Common.Binding.Commands;
using Assets.Views.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardActiveElementHelper
	{
		public bool SectorBuilding;
		public Action ExternalCallback;
		
		public Vector3 SelectionPosition;
		public UIWidget SelectionAreaParent;
		public float Scale;
	}
}
