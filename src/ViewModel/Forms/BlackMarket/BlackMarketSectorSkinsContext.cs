/*
 * Lists every sector skin type from static data as item rows, built once in Initialize. Each time
 * the user's sector skin changes, every item is marked dirty, and each item recomputes its own
 * button state in its Refresh.
 */
using System.Linq;

using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.UnitInfo;

namespace Assets.ViewModel.Forms.BlackMarket
{
	public class BlackMarketSectorSkinsContext : RefreshableContext
	{
		public readonly Collection<BlackMarketSectorSkinsItemContext> Collection = new Collection<BlackMarketSectorSkinsItemContext>();

		public BlackMarketSectorSkinsContext()
		{
			
		}

		protected override void Initialize(UserReadContext user)
		{
			// This creates one item per SectorSkinTypes entry, in static-data order, each marked
			// dirty by its Set.
			var items = StaticData.Current.SectorSkinTypes.Select(type => new BlackMarketSectorSkinsItemContext().Set(user, type));
			Collection.Set(items);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Sector.OnSkinChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			foreach (var item in Collection)
			{
				// RefreshData only marks the item dirty, and the item then rereads the current
				// user in its own Refresh.
				item.RefreshData();
			}
		}
	}
}
