/*
 * Deposit types; Invalid is -1, so the default value 0 is the first listed type, not Invalid.
 */
namespace Assets.Model.Gameplay.Stats
{
	public enum DepositType
	{
		Invalid = -1,

		VkontakteVotes,

		FacebookCredits,

		MailruSms,

		MailruRub,

		OdnoklassnikiOk,

		Unknown,

		TuentiCreditos,

		HyvesCents,

		MambaCoins,

		MailRuMeiliki,

		GooglePlusUsd,

		PortalRub,

		PortalTerminalRub,

		/// <summary>
		/// Set to 14, so 13 matches no member after PortalTerminalRub at 12.
		/// </summary>
		PortalSmsRub = 14,

		IapUsd,

		AppStoreDollars,

		GooglePlayDollars,

		TapJoyDollars,

		PortalUsd,

		PortalEur,

		PortalGbp,

		PortalUah,

		YandexRub,

		YandexDemoRubliki,

		KongregateKreds,

		/// <summary>
		/// From here values jump to explicit anchors: 50, then 100 to 104.
		/// </summary>
		KabamUsd = 50,

		FbUsd = 100,

		FbEur,

		FbGbp,

		FbRub,

		FbCad,

		/// <summary>
		/// The mobile block runs 150 to 171, then single types at 200, 300, 400 and 500.
		/// </summary>
		FbUsdMob = 150,

		FbGbpMob,

		FbEurMob,

		FbRubMob,

		FbTryMob,

		FbDkkMob,

		FbAudMob,

		FbArsMob,

		FbBrlMob,

		FbCadMob,

		FbZarMob,

		FbChfMob,

		FbHkdMob,

		FbIlsMob,

		FbNokMob,

		FbNzdMob,

		FbSarMob,

		FbSekMob,

		FbSgdMob,

		FbPhpMob,

		FbMyrMob,

		FbMxnMob,

		TrialPay = 200,

		FacebookNppPayment = 300,

		AmazonUSD = 400,

		Usd = 500
	}
}
