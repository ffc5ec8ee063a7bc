/*
 * Flag-style login schemes; the second member implicitly takes value 2, one bit each.
 */
using System;

namespace Assets.Model.Base.Gameplay.Login
{
	[Flags]
	public enum AuthenticationScheme
	{
		GlobalId = 1,
		Facebook
	}
}
