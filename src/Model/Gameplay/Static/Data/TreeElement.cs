using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	/// <summary>
	/// One node of the tech tree, with its grid position and the parts it holds as Part flags.
	/// </summary>
	public class TreeElement
	{
        #region fields

		[Json(Key = "i")]
        public int TypeId;

		[Json(Key = "x")]
        public int X;

		[Json(Key = "y")]
        public int Y;

		[Json(Key = "e")]
        public Part Elements;

		/// <summary>
		/// Nullable, so null means the element has no echelon.
		/// </summary>
		[Json(Key = "c")]
        public int? Echelon;
		
		#endregion
	}
}
