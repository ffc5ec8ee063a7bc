/*
 * Unity component holding an inspector-editable list of colors.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using System.Collections.Generic;
	using UnityEngine;

    public class ColorList : MonoBehaviour
	{
		public List<Color> Colors = new List<Color>(2);
	}
}
