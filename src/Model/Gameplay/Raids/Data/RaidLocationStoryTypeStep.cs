using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// Static data for one story step: its texts, location types, bonuses and levels.
    /// </summary>
    public class RaidLocationStoryTypeStep
    {
        [Json("i")]
        public int StepId;

        [Json("e")]
        public int StoryId;

        [Json("p")]
        public string PictureUrl;

        [Json("n")]
        public LocalizedText Name;

        [Json("r")]
        public LocalizedText Intro;

        [Json("u")]
        public LocalizedText IntroVoiceUrl;

        [Json("b")]
        public LocalizedText Outro;

        [Json("c")]
        public LocalizedText OutroVoiceUrl;

        [Json("d")]
        public LocalizedText Description;

        [Json("a")]
        public RaidLocationTypeId RaidLocationTypeIdAttacking;

        [Json("o")]
        public RaidLocationTypeId RaidLocationTypeIdDefensive;

        [Json("ab")]
        public RaidLocationStoryBonus AttackingLocationBonus;

        [Json("db")]
        public RaidLocationStoryBonus DefensiveLocationBonus;

        [Json("v")]
        public int RaidLocationLevel;

        [Json("l")]
        public int StartLevel;

        /// <summary>
        /// Nullable, so an absent alternate start level stays distinct from 0.
        /// </summary>
        [Json("lb")]
        public int? StartLevelB;

        [Json("h")]
        public int Strength;
    }
}
