/*
 * UI elements the wizard can track; values implicitly run 0 to 12 in declaration order.
 */
namespace Assets.ViewModel.Base.Controls.Wizard
{
	public enum FirstVisitedElements
	{
		UnitShop,
		UserInfo,
		BlackMarket,
		BlackMarketHospital,
		ScientificCenter,
		GlobalMap,
		Embassy,
		QuestsForm,
		DailyQuests,
		PVPForm,
		HospitalForm,
		Obelisk,
		BeaconsMap
	}
}
