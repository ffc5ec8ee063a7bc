/*
 * Forwards the OnClick message NGUI sends a clicked collider to the Click delegate.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
	public class TabButtonBehaviour : MonoBehaviour
	{
		public Action Click;

		private void OnClick()
		{
			if (Click != null)
			{
				Click();
			}
		}
	}
}
