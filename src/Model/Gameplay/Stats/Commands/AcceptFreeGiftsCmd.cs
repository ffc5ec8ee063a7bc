/*
 * Accepts incoming free gifts named by social request ids, credits their rewards to the user
 * locally and then reconciles with the server's reply. The constructor attaches the Facebook
 * access token when credentials exist. Validate rejects the call at the accepted-gift cap, with no
 * token or with no ids. PreEdit matches ids to stored gifts, credits each match and records it in
 * _acceptedGifts, which Undo walks to reverse those changes. Edit and EditOnFullUserRefresh close
 * the Facebook requests the server reports as removed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats.Commands
{
    public class AcceptFreeGiftsCmd : UserEditCmd<AcceptFreeGiftsCmd.Input, AcceptFreeGiftsCmd.Output>
    {
        /// <summary>
        /// Gifts credited by the latest PreEdit, in acceptance order; PreEdit resets it, and Undo
        /// reverses exactly these gifts.
        /// </summary>
        private List<FreeGift> _acceptedGifts;

        public AcceptFreeGiftsCmd(List<string> requestIds)
        {
            var inp = new Input
                {
                    RequestIds = requestIds
                };
            // Without credentials UserAccessToken stays null, and Validate then rejects the
            // command.
            var creds = AppModel.Social.Facebook.CreateCredentials();
            if (creds != null) inp.UserAccessToken = creds.AccessToken;
            Init("AcceptFreeGifts", inp);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // The same cap of 10 is checked again per gift in PreEdit, because one batch can raise
            // AcceptedToday up to it.
            if (user.Stats.FreeGifts.AcceptedToday >= 10)
                throw new ClientLogicException("Max limit of accepted gifts reached!");
            if (string.IsNullOrEmpty(input.UserAccessToken))
                throw new ClientLogicException("Client hasn't passed user access token.");
            if (!input.RequestIds.Any())
                throw new ClientLogicException("No requestId specified.");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Only the first 10 ids are kept, and the per-gift check below can stop the loop
            // sooner.
            if (input.RequestIds.Count > 10)
                input.RequestIds = input.RequestIds.GetRange(0, 10);
            _acceptedGifts = new List<FreeGift>();
            // Ids are cut to the text before their first underscore and then prefix-matched
            // against each stored gift's SocialRequestId.
            var requests = GetFacebookRequests(input.RequestIds);
            foreach (var request in requests)
            {
                // Recomputed on every pass because AcceptedToday grows below: starting from 8, two
                // gifts are accepted and the third id ends the loop.
                var availableNum = 10 - user.Stats.FreeGifts.AcceptedToday;
                if (availableNum <= 0) break;
                // Takes the first gift whose id starts with the request id; ids with no matching
                // gift are skipped. The index is still valid for RemoveAt below because Gifts
                // isn't changed in between.
                var gift = user.Stats.FreeGifts.Gifts.FindIndex(f => f.SocialRequestId.StartsWith(request));
                if (gift == -1) continue;
                var freeGift = user.Stats.FreeGifts.Gifts[gift];
                // A bonus gift whose creation date no longer passes IsBonusGiftRequest loses its
                // bonus flag and gets a recalculated reward before it is credited.
                if (freeGift.Bonus && !user.Stats.IsBonusGiftRequest(freeGift.DateCreated))
                {
                    freeGift.Bonus = false;
                    freeGift.Resources = user.Stats.RecalculateExpiredGift(freeGift);
                }

                if (AppModel.Settings.Features.Unit.DailyIncomingLimitEnabled)
                {
                    if (user.Units.IsDailyLimitExceeded(freeGift.Resources))
                    {
                        // The amount over the daily incoming limit is removed and clamped at zero.
                        // If nothing is left, the whole command fails instead of accepting an
                        // empty gift, the gift keeps its reward and the gifts taken before it in
                        // this batch are given back.
                        var returnGold = user.Units.GetResoucesAmountToReturn(freeGift.Resources);
                        var resources = Resources.Substract(freeGift.Resources, returnGold);
                        resources.ThresholdMin(Resources.Zero);
                        if (System.Math.Abs(resources.GetAny()) <= double.Epsilon)
                        {
                            Undo(user, input);
                            throw new ClientLogicException("Max limit of accepted gifts reached!");
                        }
                        freeGift.Resources = resources;
                    } 
                    
                    // The counter grows by the reward after any trimming, which is the same amount
                    // credited below and later subtracted by Undo.
                    user.Units.IncIncomingResourcesCounter(freeGift.Resources);
                }
                user.Resources.Add(freeGift.Resources);
                user.Stats.FreeGifts.AcceptedToday++;
                // Removal from Gifts is what marks a gift as accepted; Undo re-adds it at the end
                // of the list, not at its old index.
                user.Stats.FreeGifts.Gifts.RemoveAt(gift);
                _acceptedGifts.Add(freeGift);
            }

            // The change event is raised even when no gift matched.
            user.Stats.OnFreeGiftsChanged.Enqueue();
        }

        /// <summary>
        /// Takes the server's account as the user's resources, then closes the requests the server
        /// removed.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            user.Resources.UpdateAccount(output.Account);
            RemoveFacebookRequests(output);
        }

        /// <summary>
        /// On a full user refresh only the Facebook requests are closed; the account is not applied
        /// here.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            RemoveFacebookRequests(output);
        }

        /// <summary>
        /// For each accepted gift, lowers AcceptedToday, subtracts the reward from resources and
        /// from the incoming counter, and puts the gift back into Gifts.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            foreach (var gift in _acceptedGifts)
            {
                user.Stats.FreeGifts.AcceptedToday--;
                user.Resources.Substract(gift.Resources);
                user.Units.DecIncomingResourcesCounter(gift.Resources);
                user.Stats.FreeGifts.Gifts.Add(gift);
            }
            user.Stats.OnFreeGiftsChanged.Enqueue();
        }

        private void RemoveFacebookRequests(Output output)
        {
            // Nothing is closed when there is no reply or when the server does not ask for
            // client-side removal.
            if (output == null || !output.RemoveOnClient) return;
            AppModel.Social.Facebook.CloseRequests(output.RemovedRequestIds);
        }

        /// <summary>
        /// Example: "111_222" gives "111", "abc" has no underscore and is dropped, and a null input
        /// gives an empty list.
        /// </summary>
        private static IEnumerable<string> GetFacebookRequests(IEnumerable<string> fullRequestIds)
        {
            var requestIds = new List<string>();
            if (fullRequestIds == null) return requestIds;
            foreach (var id in fullRequestIds)
            {
                if (id.IndexOf("_", System.StringComparison.Ordinal) <= -1) continue;
                var requestId = id.Split('_')[0];
                requestIds.Add(requestId);
            }
            return requestIds;
        }

        public class Input
        {
            [Json("i")]
            public List<string> RequestIds;

            [Json("t")]
            public string UserAccessToken;
        }

        public class Output
        {
            [Json("r")]
            public string[] RemovedRequestIds;

            [Json("a")]
            public UserAccount Account;

            [Json("m")]
            public bool RemoveOnClient;
        }
    }
}
