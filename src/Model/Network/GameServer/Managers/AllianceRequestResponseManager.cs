/*
 * Links alliance requests and replies to the user's alliance state. InitRequestDto copies the
 * alliance id and revision into an outgoing request under a read context. ProcessResponseDto
 * applies a reply under an edit context. It returns false only when the reply carried no alliance
 * data and the revision was bumped instead.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;

namespace Assets.Model.Network.GameServer.Managers
{
    public class AllianceRequestResponseManager
    {
        public void InitRequestDto(AllianceRequestDto dto)
        {
            using (UserReadContext context = AppModel.ReadUser())
            {
                dto.AllianceId = context.Alliance.Id;
                dto.KnownAllianceRevision = context.Alliance.Revision;
            }
        }

        public bool ProcessResponseDto(AllianceResponseDto dto)
        {
            // An inactive model, a null DTO or, below, a user outside any alliance counts as
            // handled and returns true with nothing changed.
            if (!AppModel.IsActive || dto == null) return true;

            using (UserEditContext context = AppModel.EditUser())
            {
                if (!context.Alliance.UserInAlliance) return true;

                // Did the server prompted to update alliance?
                if (dto.AllianceGameData == null)
                {
                    // Without alliance data, the local revision is incremented and the caller is
                    // told that no full refresh happened.
                    ++context.Alliance.Revision;
                    return false;
                }

                // A null name leaves the current name in place.
                if (dto.Name != null) context.Alliance.Name = dto.Name;

                context.UpdateOnFullAllianceRefresh(dto);

                context.Alliance.LoadNotes();
                // The city held is asked for again with its revision (no notice of the city's
                // changes reaches this version): it comes back only when its revision moved.
                context.Alliance.City.LoadCity();

                UpdateMembersTroopsStats(context, dto);
                UpdateTowersTroopsStats(context, dto);

                return true;
            }
        }

        private void UpdateMembersTroopsStats(UserEditContext user, AllianceResponseDto dto)
        {
            if (dto.UserTroopsStats == null)
            {
                return;
            }

            // Members missing from either dictionary keep their earlier stats. Last-week stats are
            // applied only when current stats were sent, because the method returns early
            // otherwise.
            foreach (AllianceMember member in user.Alliance.Membership.Members)
            {
                AllianceUserTroopsStats allianceUserTroopsStats;
                if (dto.UserTroopsStats.TryGetValue(member.UserId, out allianceUserTroopsStats))
                {
                    member.UserTroopsStats = allianceUserTroopsStats;
                }

                if (dto.UserTroopsStatsLastWeek != null)
                {
                    if (dto.UserTroopsStatsLastWeek.TryGetValue(member.UserId, out allianceUserTroopsStats))
                    {
                        member.UserTroopsStatsLastWeek = allianceUserTroopsStats;
                    }
                }
            }
        }

        private void UpdateTowersTroopsStats(UserEditContext user, AllianceResponseDto dto)
        {
            if (dto.TowerUnitsStats == null)
            {
                return;
            }

            // The whole tower stats map is replaced, not merged.
            user.Alliance.Towers.TowerUserTroopsStats = dto.TowerUnitsStats;
        }
    }
}
