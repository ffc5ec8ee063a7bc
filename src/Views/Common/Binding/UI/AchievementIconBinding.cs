/*
 * Shows an achievement or quest icon on the UISprite of the same object, chosen from an int id
 * held in a bound property. Bind resolves the property at Path, and each change runs OnChange,
 * which passes the id to GetSpriteName and writes the result to the sprite. GetSpriteName maps
 * known ids to an AchievementIcons member and uses that member's ordinal as an index into the
 * SpriteNames list. Ids it does not know, and matches whose index is past the end of the list,
 * fall back to a sprite name built from the id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Achievement Quest Icon Binding")]
    public class AchievementIconBinding : NguiBinding
    {
        /// <summary>
        /// Sprite names in AchievementIcons declaration order: entry 0 is used for RatingTop, entry
        /// 1 for SteelResources and so on, so reordering either the enum or this list changes which
        /// sprite each id gets.
        /// </summary>
        public List<string> SpriteNames;

        private UISprite _uiSprite;
        protected Property<int> SpriteNameIndex;

        protected override void OnAwake()
        {
            _uiSprite = gameObject.GetComponent<UISprite>();

            // A missing UISprite fails at Awake with an exception, which is why OnChange can use
            // _uiSprite without a null check.
            if (_uiSprite == null)
            {
                throw new NullReferenceException("UISprite == null");
            }
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null) return;

            // Only an int property is taken; for any other type nothing is subscribed.
            if (!property.TryGetProperty(out SpriteNameIndex)) return;

            property.OnChange += OnChange;
        }
        protected override void Unbind()
        {
            Unsubscribe(ref SpriteNameIndex);
        }
        protected override void OnChange()
        {
            if (SpriteNameIndex == null) return;

            int id = SpriteNameIndex.Value;
            _uiSprite.spriteName = GetSpriteName(id);

            base.OnChange();
        }

        /// <summary>
        /// Member order matters: the ordinal of each member, from RatingTop = 0 to Virality = 22,
        /// is the index read from SpriteNames.
        /// </summary>
        private enum AchievementIcons
        {
            RatingTop, SteelResources, Rainforcement, GoldResources, Technology, MeatResources, 
            Caravan, AllianceDailyQuest, PersonalDailyQuest, Attack, AllianceRating, AllResources,
            Worker, MeatLocation, SteelLocation, GoldLocation,  CrystalLocation, RaidAttack, Defense, 
            Bunker, CreateAlliance, FacebookId, Virality
        }

        /// <summary>
        /// The checks run in order and none returns early, so when an id matches several checks the
        /// last match wins.
        /// </summary>
        protected virtual string GetSpriteName(int id)
        {
            // Null means no check has matched yet.
            AchievementIcons? spriteIndex = null;
            if (id == 0 || id == 1)
            {
                spriteIndex = AchievementIcons.RatingTop;
            }

            if (id == 10 || id == 24)
            {
                spriteIndex = AchievementIcons.SteelResources;
            }

            if (id == 3 || id == 2)
            {
                spriteIndex = AchievementIcons.Rainforcement;
            }

            if (id == 11 || id == 25)
            {
                spriteIndex = AchievementIcons.GoldResources;
            }

            if (id == 12 || id == 13 || id == 23)
            {
                spriteIndex = AchievementIcons.Technology;
            }

            if (id == 9 || id == 26)
            {
                spriteIndex = AchievementIcons.MeatResources;
            }

            if (id == 28)
            {
                spriteIndex = AchievementIcons.Caravan;
            }

            if (id == 30)
            {
                spriteIndex = AchievementIcons.AllianceDailyQuest;
            }

            if (id == 29)
            {
                spriteIndex = AchievementIcons.PersonalDailyQuest;
            }

            if (id == 32)
            {
                spriteIndex = AchievementIcons.Attack;
            }

            // Ids above 200000 are shifted down by 200000 before the checks that follow, so 200110
            // is tested as 110; 200000 itself and smaller ids are left as they are. The checks
            // above this point see the unshifted id.
            int index = id - 200000;
            if (index > 0)
            {
                id = index;
            }

            // An id listed here and again in a later check, as 110 and 160000 are in the
            // RaidAttack check, ends with the later icon.
            if (id == 110 || id == 157 || id == 160001 || id == 160000)
            {
                spriteIndex =  AchievementIcons.Attack;
            }

            if (id >= 14000 && id <= 14004)
            {
                spriteIndex = AchievementIcons.Technology;
            }

            if (id >= 16030 && id <= 16034 || id == 179)
            {
                spriteIndex = AchievementIcons.Caravan;
            }

            if (id >= 13080 && id <= 13084)
            {
                spriteIndex = AchievementIcons.Rainforcement;
            }

            if (id >= 16041 && id <= 16050)
            {
                spriteIndex = AchievementIcons.PersonalDailyQuest;
            }

            if (id >= 16051 && id <= 16060)
            {
                spriteIndex = AchievementIcons.AllianceDailyQuest;
            }

            if (id == 180 || (id >= 1636 && id <= 1641))
            {
                spriteIndex = AchievementIcons.AllianceRating;

            }

            if (id >= 14035 && id <= 14039)
            {
                spriteIndex = AchievementIcons.RatingTop;
            }

            if (id == 15001)
            {
                spriteIndex = AchievementIcons.FacebookId;
            }

            if (id == 160003)
            {
                spriteIndex = AchievementIcons.AllResources;
            }

            if (id == 70751 || id == 70753 || id == 70754)
            {
                spriteIndex = AchievementIcons.Worker;
            }

            if (id == 70001 || id == 70002)
            {
                spriteIndex = AchievementIcons.MeatLocation;
            }

            if (id == 70004 || id == 70003)
            {
                spriteIndex = AchievementIcons.GoldLocation;
            }

            if (id == 70758)
            {
                spriteIndex = AchievementIcons.CreateAlliance;
            }

            if (id == 70005 || id == 70006)
            {
                spriteIndex = AchievementIcons.SteelLocation;
            }

            if (id == 70007 || id == 70008)
            {
                spriteIndex = AchievementIcons.CrystalLocation;
            }

            if (id == 120 || id == 129 || id == 139 || id == 150 || id == 110 || id == 160000 || id == 160002 || id == -1)
            {
                spriteIndex = AchievementIcons.RaidAttack;
            }

            if (id == 128 || id == 183)
            {
                spriteIndex = AchievementIcons.Defense;
            }

            if (id == 170 || id == 171 || id == 172)
            {
                spriteIndex = AchievementIcons.Bunker;
            }

            if (id == 70756)
            {
                spriteIndex = AchievementIcons.Virality;
            }

            if (spriteIndex != null)
            {
                int spriteIndexNumber = (int) spriteIndex.Value;
                // A matched icon whose ordinal is past the end of SpriteNames, such as Virality
                // (22) with a 10-entry list, falls through to the id-based name.
                if (spriteIndexNumber >= 0 && spriteIndexNumber < SpriteNames.Count)
                {
                    return SpriteNames[spriteIndexNumber];
                }
            }

            // Uses the possibly shifted id, so 200500 gives "q_500". The invariant culture keeps
            // the digits independent of the device locale.
            return string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
        }
    }
}
