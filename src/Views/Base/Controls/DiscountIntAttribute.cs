/*
 * Marker attribute placed on integer discount-type lists in the view components.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
	public class DiscountIntAttribute : PropertyAttribute
	{
	}
}
