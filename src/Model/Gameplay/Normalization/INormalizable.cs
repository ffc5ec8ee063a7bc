/*
 * Returns an object's next INEvent for a user at a given time.
 */
using System;

namespace Assets.Model.Gameplay.Normalization
{
	public interface INormalizable
	{
		INEvent GetNextEvent(UserEditContext user, DateTime time);
	}
}
