/*
 * Records free gifts sent to social ids. PreEdit adds recipients to SentToSocialIdsToday before
 * the server replies, and Edit then reconciles that set with the id list the server returns.
 * _added, created by PreEdit, holds the ids this command inserted, and both Edit and Undo read it.
 * The recipient change event is raised only when the set actually changed.
 */
using System.Collections.Generic;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats.Commands
{
    public class SendFreeGiftsCmd : UserEditCmd<SendFreeGiftsCmd.Input, List<string>>
    {
        private List<string> _added;

        public SendFreeGiftsCmd(List<string> recivers, bool sendBack, string baseRequestId)
        {
            Init("SendFreeGifts", new Input
            {
                Receivers = recivers,
                SendBack = sendBack,
                BaseRequestId = baseRequestId
            });
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _added = new List<string>();
            foreach (var recipient in input.Receivers)
            {
                // Ids already present, including repeats earlier in the same input, are skipped,
                // so _added holds each newly inserted id once.
                if (user.Stats.FreeGifts.SentToSocialIdsToday.Contains(recipient)) continue;
                user.Stats.FreeGifts.SentToSocialIdsToday.Add(recipient);
                _added.Add(recipient);
            }

            if (_added.Count > 0)
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
        }

        /// <summary>
        /// Makes the set agree with the server: with _added {A, B} and output {A, C}, B is removed,
        /// C is added and the change event is raised.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, List<string> output)
        {
            var old = false;
            var changed = false;
            foreach (var added in _added)
            {
                if (!output.Contains(added))
                {
                    old = true;
                    user.Stats.FreeGifts.SentToSocialIdsToday.Remove(added);
                }
            }
            foreach (var recipient in output)
            {
                if (_added.Contains(recipient)) continue;
                changed = true;
                user.Stats.FreeGifts.SentToSocialIdsToday.Add(recipient);
            }

            if (old || changed)
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
        }

        /// <summary>
        /// Removes only ids this command inserted, so ids that were present before stay.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            foreach (var added in _added)
                user.Stats.FreeGifts.SentToSocialIdsToday.Remove(added);
            if (_added.Count > 0)
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
        }

        public class Input
        {
            [Json("u")]
            public List<string> Receivers;

            [Json("b")]
            public bool SendBack;

            [Json("r")]
            public string BaseRequestId;
        }
    }
}
