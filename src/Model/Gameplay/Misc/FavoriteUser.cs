/*
 * Serialized entry for a favorite user, with its type and a comment.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Misc
{
	public class FavoriteUser
	{
		[Json("u")] public long UserId;
		[Json("t")] public FavoriteUserTypeId TypeId;
		[Json("c")] public string Comment;
	}
}
