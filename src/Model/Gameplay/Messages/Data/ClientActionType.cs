/*
 * Nine client actions numbered 0 (OpenBuilding) to 8 (OpenTechnologyTree).
 */
namespace Assets.Model.Gameplay.Messages.Data
{
	public enum ClientActionType
	{
		OpenBuilding,

		OpenQuest,

		OpenUrl,

		OpenBank,

		OpenGift,

		OpenUnitShop,

		OpenBuildingShop,

		OpenMap,

		OpenTechnologyTree
	}
}
