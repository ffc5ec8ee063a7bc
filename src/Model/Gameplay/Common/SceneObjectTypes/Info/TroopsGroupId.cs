/*
 * Troop groups numbered 0 (Infantry) to 9 (Bugs), then 20 (Missile) to 23 (Air).
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum TroopsGroupId
	{
		Infantry,

		Infantry2,

		Artillery,

		Artillery2,

		Armoured,

		Armoured2,

		Aerospace,

		Aerospace2,

		Robots,

		Bugs,

		Missile = 20,
		Recon,
		Cavalery,
		Air
	}
}
