/*
 * Declares an empty marker attribute with no AttributeUsage, so it can be applied to any target.
 */
using System;

namespace Assets.Views.Base.Popups
{
	public class UIMethod : Attribute
	{
	}
}
