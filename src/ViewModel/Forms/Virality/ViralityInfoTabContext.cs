/*
 * Fills the first virality tab on each refresh. It sets the group title and a Facebook hint chosen
 * by the authentication flag, which the base class sets just before OnRefresh. It then configures
 * two ViralityInfoBlockContext blocks, one for friends who registered and one for friends who
 * reached the target level, each with its own friend count from the user's invitation data.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Achievements;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.Virality
{
    public class ViralityInfoTabContext : ViralityTabsBaseContext
    {
        /// <summary>
        /// Used only in the second block's texts. The achievement type is fixed separately as
        /// FriendsReached15, so changing this value changes the wording but not which achievements
        /// are counted.
        /// </summary>
        private const int InvitedPlayerTargetLevel = 15;

        public readonly StringProperty FirstGroupTitle = new StringProperty();
        public readonly StringProperty FacebookInfo = new StringProperty();

        public readonly ViralityInfoBlockContext FirstInfoBlock = new ViralityInfoBlockContext();
        public readonly ViralityInfoBlockContext SecondInfoBlock = new ViralityInfoBlockContext();

        protected override void OnRefresh(UserReadContext user)
        {
            // Both counts come from AotCount over the invitation lists and become each block's
            // FriendsQuantity.
            var acceptedInvitations = user.Invitation.AcceptedInvitations.AotCount();
            var reachedLevelInvitations = user.Invitation.ReachedLevelInvitations.AotCount();

            // Formatting with "{0}" returns the localized string unchanged.
            FirstGroupTitle.Set(String.Format("{0}", Localizer.Instance.Localize("forms-viralityForm-inviteFriendsGetReward")));

            FacebookInfo.Set(FacebookIsAuthenticated
                ? Localizer.Instance.Localize("forms-viralityForm-faceBookInfo")
                : Localizer.Instance.Localize("forms-viralityForm-faceBookInfoNotAuthenticated"));

            FirstInfoBlock.Set(user, new ViralityInfoBlockContext.ViralityInfoParamters{
                Title       = String.Format("{0}", Localizer.Instance.Localize("forms-viralityForm-joinFriendsToGame")),
                PromoText   = Localizer.Instance.Localize("forms-viralityForm-friendsStarPlayYouGerReward"),
                TargetText  = Localizer.Instance.Localize("forms-viralityForm-friendStartedPlay"),
                Quantity    = acceptedInvitations,
                TypeId      = AchievementTypeId.FriendsRegistered
            });

            SecondInfoBlock.Set(user, new ViralityInfoBlockContext.ViralityInfoParamters{
                Title       = String.Format("{0}", Localizer.Instance.Localize("forms-viralityForm-playTogether")),
                PromoText   = String.Format(Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevelReward"), InvitedPlayerTargetLevel),
                TargetText  = String.Format(Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevel"), InvitedPlayerTargetLevel),
                Quantity    = reachedLevelInvitations,
                TypeId      = AchievementTypeId.FriendsReached15
            });
        }
    }
}
