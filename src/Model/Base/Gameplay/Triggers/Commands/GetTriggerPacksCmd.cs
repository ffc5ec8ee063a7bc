/*
 * Requests trigger packs from the server with no input and hands the returned list to
 * AppModel.Triggers.UpdatePacks on success.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Triggers.Commands
{
	public class GetTriggerPacksCmd : GameCmd<Void, GetTriggerPacksCmd.Output>
	{
		public class Output
		{
			/// <summary>
			/// Read from key "p" of the reply.
			/// </summary>
			[JsonAttribute("p")]
			public List<TriggerPack> Packs;
		}


		public GetTriggerPacksCmd()
		{
			Init("GetTriggerPacks", null);
		}

		protected override void OnOk(Output result)
		{
			AppModel.Triggers.UpdatePacks(result.Packs);
		}
	}
}
