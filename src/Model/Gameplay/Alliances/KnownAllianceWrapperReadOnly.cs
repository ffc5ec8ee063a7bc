/*
 * Gives access to an alliance's known-alliance data. UpdateImpl binds KnownData to the alliance's
 * game data and must run before any lookup, or KnownData is null and the lookups throw. The
 * read-only base finds entries by alliance id. The subclass edits the bound lists in place and
 * merges a full refresh, trimming what the current member may see.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer.Dto;

namespace Assets.Model.Gameplay.Alliances
{
	public abstract class KnownAllianceWrapperReadOnly : IAllianceWrapper
    {
        protected KnownAllianceData KnownData;

        void IAllianceWrapper.UpdateImpl(Alliance alliance)
		{
			KnownData = alliance.GameData.KnownAllianceData.MustBeUpdatable();
		}

	    /// <summary>
	    /// Returns the first entry with that alliance id, or null when none matches.
	    /// </summary>
	    public KnownAlliance this[long id] {get { return KnownData.KnownAlliances.FirstOrDefault(a => a.AllianceId == id); }}

	    public KnownAllianceRequest GetRequest(long id)
		{
			return KnownData.KnownAllianceRequests.FirstOrDefault(a => a.FromAllianceId == id);
		}
    }

	public class KnownAllianceWrapper : KnownAllianceWrapperReadOnly
	{
		/// <summary>
		/// No duplicate check: adding the same id twice leaves two entries, the indexer finds only
		/// the first, and RemoveKnownAlliance removes both.
		/// </summary>
		public void AddKnownAlliance(KnownAlliance knownAlliance)
		{
			KnownData.KnownAlliances.Add(knownAlliance);
		}

		public void RemoveKnownAllianceRequest(long id)
		{
			KnownData.KnownAllianceRequests.RemoveAll(kr => kr.FromAllianceId == id);
		}

		public void RemoveKnownAlliance(long id)
		{
			KnownData.KnownAlliances.RemoveAll(ka => ka.AllianceId == id);
		}

		public KnownAllianceProposal Proposal { get { return KnownData.Proposal; } set { KnownData.Proposal = value; } }

		public void UpdateOnFullAllianceRefresh(UserEditContext user, AllianceResponseDto dto)
		{
			if (dto.KnownAllianceData == null)
				return;

			// False when there is no current member, so such a refresh falls back to the
			// restricted view.
			var hasAccess = user.Alliance.CurrentMember != null && user.Alliance.CurrentMember.CanMakeDiplomaticDecision;

			// With no data bound yet, the DTO's data is handed over whole, without the access
			// filtering below.
			if (KnownData == null)
			{
				user.Alliance.SetKnownAllianceData(dto.KnownAllianceData);
				return;
			}

			KnownData.KnownAllianceRequests = hasAccess ? dto.KnownAllianceData.KnownAllianceRequests : new List<KnownAllianceRequest>();
			KnownData.Proposal = dto.KnownAllianceData.Proposal;

			if (hasAccess)
			{
				KnownData.KnownAlliances = dto.KnownAllianceData.KnownAlliances;
			}
			else
			{
				// Without diplomatic rights only active relations are kept, and their initiating
				// and terminating states are cleared on the DTO's own objects, not on copies.
				var activeKnownAlliances = new List<KnownAlliance>();
				foreach (var knownAlliance in dto.KnownAllianceData.KnownAlliances)
				{
					if (knownAlliance.ActiveState != null)
					{
						knownAlliance.InitiatingState = null;
						knownAlliance.TerminatingState = null;
						activeKnownAlliances.Add(knownAlliance);
					}
				}
				KnownData.KnownAlliances = activeKnownAlliances;
			}
		}
	}
}
