/*
 * Asks the auth server which game accounts, per cluster, belong to the given Facebook ids, and
 * stores the mapping in the app's Facebook notes. Execute runs the inner RealGetFacebookUsersCmd
 * with its notifier in sync mode. On success each dictionary entry becomes a NoteInfo in _infos,
 * and the account on the current cluster is picked for each one. Those social ids go to LoadNotes.
 * When LoadNotes returns true, this callback stops. Otherwise OnOk pushes _infos to Notes.Update
 * and finishes. Errors forward the server's fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Build;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class GetFacebookUsersCmd : BaseGetUsersCmd
	{
		private readonly List<long> _fbUsers;
		/// <summary>
		/// Filled from the server reply and handed whole to Notes.Update in OnOk.
		/// </summary>
		private readonly List<NoteInfo> _infos;

		public class NoteInfo
		{
			public readonly long FacebookId;

			/// <summary>
			/// One entry per cluster where the Facebook user has an account. It can be null, and
			/// the selection in Execute filters that case.
			/// </summary>
			public readonly List<GetFacebookUsersCmd.ClusterUserId> Users;

			public NoteInfo(long facebookId, List<GetFacebookUsersCmd.ClusterUserId> users)
			{
				FacebookId = facebookId;
				Users = users;
			}
		}

		private class Input
		{
			[Json.Json("a")] 
			public int AppId;

			[Json.Json("f")]
			public long[] FacebookIds;
		}

		private class Output
		{
			[Json.Json("f")]
			public Dictionary<long, List<ClusterUserId>> FacebookIdToSocialId;
		}

		public class ClusterUserId
		{
			[Json.Json("i")]
			public long SocialId;

			[Json.Json("c")]
			public int Cluster;
		}

		public GetFacebookUsersCmd(List<long> fbUsers) : base("GetClustersSocialIdsForFacebookIds")
		{
			_fbUsers = fbUsers;
			_infos = new List<NoteInfo>();
		}

		public override void Execute()
		{
			Notifier.OnStarting();

			var rCmd = new RealGetFacebookUsersCmd(_fbUsers);
			rCmd.SwitchNotifierToSyncMode()
				.IfOk(cmd =>
				{
					var fgUsersCmd = (RealGetFacebookUsersCmd)cmd;
					var output = fgUsersCmd.Response.Dto;
					// An empty reply still counts as success: OnOk updates the notes with whatever
					// _infos holds.
					if (output == null || output.FacebookIdToSocialId == null)
					{
						OnOk();
						return;
					}
					foreach (var pair in output.FacebookIdToSocialId)
					{
						var fbId = pair.Key;
						var users = pair.Value;
						_infos.Add(new NoteInfo(fbId, users));
					}
					var currentClusterId = AppModel.Auth.GetCurrentClusterId();
					// Find keeps the first account on the current cluster. Example with current
					// cluster 2 and reply {10:[{i:5,c:1},{i:7,c:2}], 11:null, 12:[{i:9,c:1}]}:
					// entry 11 is dropped because its list is null, and entry 12 has no cluster-2
					// account, so only CreateSocialId(7) remains.
					var noteIds = _infos.Where(i => i.Users != null).Select(i => i.Users.Find(c => c.Cluster == currentClusterId)).Where(c => c != null).Select(c => AuthManager.CreateSocialId(c.SocialId)).ToArray();
					// A true result means LoadNotes took over, so this callback neither finishes
					// nor updates the notes here.
					if (LoadNotes(noteIds))
					{
						return;
					}

					OnOk();
				})
				.IfError(c =>
				{
					OnError(c.Response.FaultDto);
				})
				.Execute();
		}

		protected override void OnOk()
		{
			AppModel.Social.Facebook.Notes.Update(_infos);

			Notifier.OnOk();
			Notifier.OnFinished();
		}

		protected override void OnError(Assets.Model.Base.Network.GameServer.Dto.FaultDto dto)
		{
			FaultDto = dto;
			Notifier.OnError();
			Notifier.OnFinished();
		}

		/// <summary>
		/// The raw server request. Its OnOk is empty because the outer command's IfOk handles the
		/// reply.
		/// </summary>
		private class RealGetFacebookUsersCmd : AuthCmd<Input, Output>
		{
			public RealGetFacebookUsersCmd(List<long> fbUsers)
			{
				// The ids are copied into an array when the command is built, so later changes to
				// the caller's list do not reach the request.
				Init("GetClustersSocialIdsForFacebookIds", new Input
				{
					AppId = BuildSettings.ApplicationId,
					FacebookIds = fbUsers.ToArray()
				});
			}

			protected override void OnOk()
			{}
		}
	}
}
