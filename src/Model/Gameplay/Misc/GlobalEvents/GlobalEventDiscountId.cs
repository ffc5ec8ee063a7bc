/*
 * Discount event ids in blocks of one hundred, one block per platform, each holding ten members at
 * base+1 to base+10; None is 0, and numbers between blocks match no member.
 */
namespace Assets.Model.Gameplay.Misc.GlobalEvents
{
	public enum GlobalEventDiscountId
	{
		None = 0,

		VkontakteDiscount15 = 1,

		VkontakteDiscount20,

		VkontakteDiscount25,

		VkontakteDiscount30,

		VkontakteDiscount40,

		VkontakteDiscount50,

		/// <summary>
		/// Name suffixes stop rising here: this member is 7, after the one suffixed 50 at 6, and
		/// every block except the one at 701 keeps this order.
		/// </summary>
		VkontakteDiscount35,

		VkontakteDiscount60,

		VkontakteDiscount75,

		VkontakteDiscount80,

		OdnoklassnikiDiscount15 = 101,

		OdnoklassnikiDiscount20,

		OdnoklassnikiDiscount25,

		OdnoklassnikiDiscount30,

		OdnoklassnikiDiscount40,

		OdnoklassnikiDiscount50,

		OdnoklassnikiDiscount35,

		OdnoklassnikiDiscount60,

		OdnoklassnikiDiscount75,

		/// <summary>
		/// The member suffixed 80 closes each block at base+10, here 110.
		/// </summary>
		OdnoklassnikiDiscount80,

		MailRuDiscount15 = 201,

		MailRuDiscount20,

		MailRuDiscount25,

		MailRuDiscount30,

		MailRuDiscount40,

		MailRuDiscount50,

		MailRuDiscount35,

		MailRuDiscount60,

		MailRuDiscount75,

		MailRuDiscount80,

		FacebookDiscount15 = 301,

		FacebookDiscount20,

		FacebookDiscount25,

		FacebookDiscount30,

		FacebookDiscount40,

		FacebookDiscount50,

		FacebookDiscount35,

		FacebookDiscount60,

		FacebookDiscount75,

		FacebookDiscount80,

		PortalRuDiscount15 = 401,

		PortalRuDiscount20,

		PortalRuDiscount25,

		PortalRuDiscount30,

		PortalRuDiscount40,

		PortalRuDiscount50,

		PortalRuDiscount35,

		PortalRuDiscount60,

		PortalRuDiscount75,

		PortalRuDiscount80,

		PortalEnDiscount15 = 501,

		PortalEnDiscount20,

		PortalEnDiscount25,

		PortalEnDiscount30,

		PortalEnDiscount40,

		PortalEnDiscount50,

		PortalEnDiscount35,

		PortalEnDiscount60,

		PortalEnDiscount75,

		PortalEnDiscount80,

		KongregateDiscount15 = 601,

		KongregateDiscount20,

		KongregateDiscount25,

		KongregateDiscount30,

		KongregateDiscount40,

		KongregateDiscount50,

		KongregateDiscount35,

		KongregateDiscount60,

		KongregateDiscount75,

		KongregateDiscount80,

		/// <summary>
		/// This block alone uses suffixes 5 to 50 in steps of five, in rising order, at 701 to 710.
		/// </summary>
		MobileDiscount5 = 701,

		MobileDiscount10,

		MobileDiscount15,

		MobileDiscount20,

		MobileDiscount25,

		MobileDiscount30,

		MobileDiscount35,

		MobileDiscount40,

		MobileDiscount45,

		MobileDiscount50,

		/// <summary>
		/// The block at 801 repeats the suffix order of the blocks from 1 to 601, ending at 810.
		/// </summary>
		PortalKabamDiscount15 = 801,

		PortalKabamDiscount20,

		PortalKabamDiscount25,

		PortalKabamDiscount30,

		PortalKabamDiscount40,

		PortalKabamDiscount50,

		PortalKabamDiscount35,

		PortalKabamDiscount60,

		PortalKabamDiscount75,

		PortalKabamDiscount80
	}
}
