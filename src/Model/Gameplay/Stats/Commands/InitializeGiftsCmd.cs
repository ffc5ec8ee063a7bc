/*
 * Sends the client's gift requests to the server as InitializeGifts and installs the FreeGiftsInfo
 * that comes back as the user's free-gift state.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats.Commands
{
	public class InitializeGiftsCmd : UserEditCmd<InitializeGiftsCmd.Input, InitializeGiftsCmd.Output>
	{
		public InitializeGiftsCmd(List<ClientGiftRequest> giftRequests)
		{
			Init("InitializeGifts", new Input
			{
				GiftRequests = giftRequests
			});
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			// Replaces the whole object, so in-place changes made by AcceptFreeGiftsCmd or
			// SendFreeGiftsCmd are overwritten.
			user.Stats.FreeGifts = output.GiftInfo;
		}

		public class Input
		{
			[Json("g")]
			public List<ClientGiftRequest> GiftRequests;
		}

		public class Output
		{
			[Json("g")]
			public FreeGiftsInfo GiftInfo;
		}
	}
}
