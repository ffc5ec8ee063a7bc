/*
 * Extension check that is true when every bit set in t is also set in e.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public static class PartUtils
    {
        public static bool IsExists(this Part e, Part t)
        {
            return (e & t) == t;
        }
    }
}
