/*
 * Reuses the missing-gold-money popup logic unchanged under another type.
 */
using Assets.ViewModel.Popups;
namespace Assets.ViewModel.Base.Popups
{
	public class BioreactorConfirmationContext : MissingGoldMoneyContext
	{	
    }
}
