/*
 * Deposit flags without the Flags attribute: Normal is 0, then 2 to 12; 1 matches none.
 */
namespace Assets.Model.Gameplay.Stats
{
	public enum DepositFlag
	{
		Normal = 0,

		FirstDepositQuest = 2,

		EarnedAmount,

		BlackFridaySale,

		FacebookMobilePayment,

		UnlimitedWeekend,

		MayHolidays,

		FacebookMobilePaymentPe,

		JulyThe4Th,

		LaborDay,

		FacebookGiftCardPayment,

		FacebookNppPayment
	}
}
