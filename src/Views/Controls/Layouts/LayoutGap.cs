/*
 * Per-child spacing that LineLayout adds before this child instead of Gap.
 */
using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
	[AddComponentMenu("Braredex/UI/Layouts/Layout Gap")]
	public class LayoutGap : MonoBehaviour
	{
		#region Fields in inspector

		public Vector2 Gap;

		#endregion
	}
}
