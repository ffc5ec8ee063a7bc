namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum AllianceMemberRankId
    {
        /// <summary>
        /// A smaller value means a higher rank; Leader 10 outranks Trainee 90. Invited at 1000
        /// sorts below every member.
        /// </summary>
        Leader = 10,
        Deputy = 20,
        Procurator = 30,
        Elite = 40,
        Diplomat = 45,
        Attacker = 50,
        Intelligence = 55,
        Defender = 60,
        Staff = 70,
        // Ranks below this value (Leader to Staff) are the alliance's officers.
        Officer = 75,
        Recruit = 80,
        Trainee = 90,
        Invited = 1000,
        LeaderReserveKernel = 85
    }
}
