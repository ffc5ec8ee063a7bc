/*
 * Bundles the current proposal, the known alliances and incoming requests for one alliance.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
    public class KnownAllianceData : IUpdatable<KnownAllianceData>
    {
	    [Json("p")] public KnownAllianceProposal Proposal;
	    [Json("k")] public List<KnownAlliance> KnownAlliances;
	    [Json("r")] public List<KnownAllianceRequest> KnownAllianceRequests;

        public KnownAllianceData() { }

		/// <summary>
		/// All three members are assigned by reference, so the lists are shared with other
		/// afterwards; a later Add or RemoveAll on either affects both.
		/// </summary>
		public void Update(UserEditContext user, KnownAllianceData other)
	    {
		    Proposal = other.Proposal;
		    KnownAlliances = other.KnownAlliances;
		    KnownAllianceRequests = other.KnownAllianceRequests;
	    }

	    public int CalcHash()
		{
			return 0;
		}
	}
}
