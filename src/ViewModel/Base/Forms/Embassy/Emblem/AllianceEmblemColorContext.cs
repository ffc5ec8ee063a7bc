/*
 * One selectable alliance emblem color option. It keeps the color id, shows the matching color
 * from AllianceEmblemData, and enqueues the id on click.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Embassy.Emblem
{
	public class AllianceEmblemColorContext : SimpleContext
	{
		#region Fields
		/// <summary>
		/// The color id exactly as passed in; this is the value a click reports.
		/// </summary>
		public int Index;

		public readonly Property<Color> Color = new Property<Color>();
		public EventNoExcept<int> OnClick = new EventNoExcept<int>(null);
		public readonly BoolProperty IsSelected = new BoolProperty();
		#endregion

		public AllianceEmblemColorContext() { }
		#region Public

		/// <summary>
		/// Does the same as the ColorId setter, but returns this so it can be chained.
		/// </summary>
		public AllianceEmblemColorContext Set(int colorId)
		{
			Color.Set(AllianceEmblemData.GetColorById(colorId));
			Index = colorId;

			return this;
		}

		/// <summary>
		/// Sets the shown color and Index together, so a click reports the new id.
		/// </summary>
		public int ColorId
		{	
			set
			{  
				Color.Set(AllianceEmblemData.GetColorById(value));
				Index = value;
			}
		}

		public void OnClickSelect()
		{
			// OnClick is a public field, so it may have been set to null from outside.
			if (OnClick != null)
				OnClick.Enqueue(Index);
		}
	}
	#endregion
}
