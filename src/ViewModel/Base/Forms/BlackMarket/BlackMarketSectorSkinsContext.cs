/*
 * Lists one item context for each sector skin type in static data. The list is built once in
 * Initialize and is not rebuilt afterwards. When the sector's skin changes, Refresh updates each
 * existing item in place through RefreshData.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketSectorSkinsContext : RefreshableContext
	{
		public readonly Collection<BlackMarketSectorSkinsItemContext> Collection = new Collection<BlackMarketSectorSkinsItemContext>();

		protected override void Initialize(UserReadContext user)
		{
			var skins = StaticData.Current.SectorSkinTypes
				.Select(type => new BlackMarketSectorSkinsItemContext().Set(user, type));
			Collection.Set(skins);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Sector.OnSkinChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Updating items in place keeps the same item objects and order that Initialize
			// created.
			foreach (var category in Collection)
			{
				category.RefreshData();
			}
		}
	}
}
