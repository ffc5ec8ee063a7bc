/*
 * Holds one tree element from JSON: a type id, X and Y, a Part value and an optional Echelon.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class TreeElement
	{
        #region fields

		[Json("i")]
        public int TypeId;

		[Json("x")]
        public int X;

		[Json("y")]
        public int Y;

		[Json("e")]
        public Part Elements;

		[Json("c")]
        public int? Echelon;
		
		#endregion
	}
}
