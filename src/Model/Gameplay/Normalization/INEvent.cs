/*
 * A time-stamped event whose Process takes a user edit context and a starting date.
 */
using System;

namespace Assets.Model.Gameplay.Normalization
{
	public interface INEvent
	{
		DateTime Time
		{
			get;
		}

		void Process(UserEditContext user, DateTime fromDate);
	}
}
