/*
 * Buys, with the user's own crystals, the alliance city resources still missing for a city or
 * technology upgrade. A subclass's Validate runs the shared alliance checks through
 * ValidateAllianceCity and sets Price. PreEdit takes Price from the user at once, without waiting
 * for a reply. Edit then squares that charge with the amount the reply returns and refreshes the
 * alliance so that the bought resources show up. Undo gives back the whole Price, so Price has to
 * stay unchanged between PreEdit and Undo.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public abstract class BuyAllianceResourcesBaseCmd<TIn> : UserEditCmd<TIn, Resources>
    {
        /// <summary>
        /// The crystal cost that the subclass's Validate works out. It must be set before PreEdit
        /// runs, because PreEdit, Edit and Undo all read it.
        /// </summary>
        protected Resources Price;

        protected BuyAllianceResourcesBaseCmd()
        {
        }

        private void ValidateCityPermissions(UserReadContext user)
        {
            if (!user.Alliance.City.HasCityPermissions())
                throw new ClientLogicException(ErrorCode.AllianceCity_OperationIsNotPermitted, "Operation not permitted");
        }

        private void ValidateAllianceNovice(UserReadContext user)
        {
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "Alliance member is on trial period");
        }

        /// <summary>
        /// The checks run in order: membership, then a discovered city, then no deletion in
        /// progress. The first one that fails throws its error code. Member rights and trial status
        /// are checked only when validatePermissions is true.
        /// </summary>
        protected void ValidateAllianceCity(UserReadContext user, bool validatePermissions)
        {
            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No alliance city discovered");

            if (user.Alliance.DeletionInProgress)
                throw new ClientLogicException(ErrorCode.Alliance_Deleted, "Alliance city is deleting");

            if (validatePermissions)
            {
                ValidateCityPermissions(user);
                ValidateAllianceNovice(user);
            }
        }

        /// <summary>
        /// Takes the whole price up front, so the user's balance already shows the purchase before
        /// any reply arrives.
        /// </summary>
        protected override void PreEdit(UserEditContext user, TIn input)
        {
            user.Resources.Substract(Price);
        }

        /// <summary>
        /// If the reply's amount differs from Price, the difference Price minus output is added
        /// back. For example, with a Price of 100 and a reply of 90, 10 is returned, so the net
        /// charge matches what the reply reports.
        /// </summary>
        protected override void Edit(UserEditContext user, TIn input, Resources output)
        {
            if (output.NotEquals(Price))
                user.Resources.Add(Price.Substract(output));
            EditOnFullUserRefresh(user, input, output);
        }

        /// <summary>
        /// The resources bought are the alliance's: its refresh brings them (and its city), on
        /// either reply.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, TIn input, Resources output)
        {
            user.Alliance.RefreshAlliance(true);
        }

        /// <summary>
        /// Returns exactly what PreEdit took, which leaves the balance as it was before the
        /// command.
        /// </summary>
        protected override void Undo(UserEditContext user, TIn input)
        {
            user.Resources.Add(Price);
            return;
        }
    }
}
