/*
 * Serves as the base for commands that bring lost troops back. Subclasses supply where the loss
 * records live through the three abstract methods. PreEdit subtracts the resurrected counts from
 * the loss records, adds the troops and swaps in the reduced records while saving the raw ones.
 * Edit then applies the server's losses and troops. Undo removes the added troops and puts the
 * saved records back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public abstract class ResurrectionCmd : UserEditCmd<ResurrectionCmd.Input, ResurrectionCmd.Output>
    {
        public class Input
        {
            [Json("t")] public Troops.Troops Troops;
            [Json("d")] public bool UseDiscount;
        }

        public class Output
        {
            [Json("p")] public Resources Price;
            [Json("t")] public Troops.Troops Troops;
            [Json("i")] public List<TroopsLosses> TroopsLosses;
        }
        

        /// <summary>
        /// Raw losses saved by PreEdit just before they are replaced. Undo writes them back, so
        /// Undo depends on PreEdit having run on this same instance.
        /// </summary>
        private List<TroopsLosses> _prevLosses;

        /// <summary>
        /// PreEdit edits the records returned here in place, then stores the whole list through
        /// SetRawLosses.
        /// </summary>
        protected abstract List<TroopsLosses> GetLosses(UserReadContext user);

        protected abstract List<TroopsLosses> GetRawLosses(UserReadContext user);

        protected abstract void SetRawLosses(UserEditContext user, List<TroopsLosses> losses);

        protected ResurrectionCmd(string commandName, Troops.Troops troops)
        {
            EventCategory = EventCategory.Hospital;
            // Only Troops is set, so Input.UseDiscount keeps its default of false.
            Init(commandName, new Input
            {
                Troops = troops
            });
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var losses = GetLosses(user);
            // For each troop type, the count t is taken from the records starting at the end of
            // the list. For example, with t = 10, a last record holding 4 and an earlier one
            // holding 8: the last record loses its entry, t becomes 6, and the earlier record
            // drops to 2. Any amount the records cannot cover is simply not subtracted.
            foreach (var kvp in input.Troops.CountByType)
            {
                var t = kvp.Value;
                for (var i = losses.Count - 1; i >= 0; i--)
                {
                    var l = losses[i];
                    long cnt;
                    if (!l.Losses.CountByType.TryGetValue(kvp.Key, out cnt)) continue;
                    var sub = Math.Min(cnt, t);
                    if (cnt == sub)
                        l.Losses.CountByType.Remove(kvp.Key);
                    else
                        l.Losses.CountByType[kvp.Key] -= sub;
                    // Stops once this record covered the rest of t, so earlier records stay
                    // untouched.
                    if (t == sub) break;
                    t -= sub;
                }
            }

            user.Troops.AddTroops(input.Troops);
            _prevLosses = GetRawLosses(user);
            SetRawLosses(user, losses);
            user.Troops.OnLossesChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The server's answer wins. Its losses replace the local ones, and if it granted a
            // different troop set, the set added in PreEdit is swapped for it.
            SetRawLosses(user, output.TroopsLosses);
            if (!output.Troops.Equals(input.Troops))
            {
                user.Troops.RemoveTroops(input.Troops);
                user.Troops.AddTroops(output.Troops);
            }
            user.Troops.OnLossesChanged.Enqueue();
            Notify(user, output.Troops);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            // On a full refresh the user state comes from the server, so only the notification is
            // sent.
            Notify(user, input.Troops);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Reverses PreEdit in the opposite order: the troops leave first, then the saved raw
            // losses are restored.
            user.Troops.RemoveTroops(input.Troops);
            SetRawLosses(user, _prevLosses);
            user.Troops.OnLossesChanged.Enqueue();
        }

        private void Notify(UserEditContext user, Troops.Troops troops)
        {
            user.Notifications.HospitalTroopsResurrected();
        }
    }
}
