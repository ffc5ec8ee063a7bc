/*
 * Attaches shared user state to each user request and applies the shared part of each response.
 * InitRequestDto moves pending local changes (read or deleted messages, clicked buildings, dirty
 * settings) out of the model and into the request. If the response fails, UndoRequestDto restores
 * the purged ids, and after a full refresh ApplyRequestChanges applies them to the new data.
 * ProcessResponseDto syncs server time and timeouts, then chooses between no update, a partial
 * update from raw data and a full refresh; its result tells the command which path ran. Note
 * refreshes are paced by the two KnownUserNotes fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer.Dto;

namespace Assets.Model.Network.GameServer.Managers
{
   public class RequestResponseManager
   {
      private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

      /// <summary>
      /// Minimum gap between note refreshes, taken from each response. It starts at zero, so until
      /// a response arrives the pacing check never holds a refresh back.
      /// </summary>
      public long KnownUserNotesRefreshTimeoutMs;
      /// <summary>
      /// Time notes were last requested or received. The default DateTime.MinValue makes the first
      /// check ask for a refresh.
      /// </summary>
      public DateTime KnownUserNotesLastUpdateTime;

      public void InitRequestDto (RequestDto dto)
      {
         using (var context = AppModel.EditUser ())
         {
            // A single clock reading is used for both the known server time and the note-refresh
            // check, so the two agree.
            DateTime utcNow = AppModel.ServerTime.UtcNow;
         
            dto.KnownUserRevision = context.Revision;
            dto.KnownServerTime = utcNow;

            // The timestamp moves forward when the flag is sent, not when notes arrive, so
            // requests made while this one is in flight do not ask again.
            if (IsRefreshKnownUserNotesNeeded (utcNow))
            {
               KnownUserNotesLastUpdateTime = utcNow;
               dto.RefreshRequests = new RequestDto.RefreshRequestsDto { RefreshKnownUserNotes = true };
            }

            // The Purge calls take these ids out of the local pending lists. UndoRequestDto hands
            // them back only if the request fails.
            dto.MessagesMarkAsReadIds = context.Messages.PurgeReadMessages ();
            dto.MessagesRemoveIds = context.Messages.PurgeDeletedMessages ();
            dto.GlobalMessagesMarkAsReadIds = context.Messages.PurgeReadGlobalMessages ();
            dto.ClickedResourceBuildingIds = context.Sector.PurgeClickedBuildings ();
            dto.KnownQuestIds = context.Quests.GetKnownQuestsIds();
            dto.FavoriteUsers = context.KnownUsers.AddingFavoriteUsers.ToArray ();
            dto.UpdatedSettings = context.GameSettings.GetIfDirty ();
         }
      }

      public bool ProcessResponseDto (ResponseDto dto)
      {
         // A true result becomes UserResponse.FullUserRefresh, so the command takes its OnOkFull
         // path.
         if (!AppModel.IsActive || dto == null)
            return true; // ignore

         AppModel.ServerTime.UtcNow = dto.ServerTime;
         // Integer division drops the remainder, so 1500 ms becomes 1 s.
         AppModel.Settings.GameServer.UserRefreshTimeoutSec = (int)(dto.RefreshTimeoutMs / 1000);
         KnownUserNotesRefreshTimeoutMs = dto.RefreshUserNoteTimeoutMs;

         // Notes returned for a refresh request also reset the pacing timer, using the server's
         // time.
         if (dto.RefreshResults != null && dto.RefreshResults.UserNotes != null)
         {
            AppModel.UserNotes.Update (dto.RefreshResults.UserNotes);
            KnownUserNotesLastUpdateTime = dto.ServerTime;
         }

         using (var context = AppModel.EditUser ())
         {
            // Quests are updated even when the revision check below finds the user data current.
            if (dto.Quests != null)
            {
               context.Quests.Update(dto.Quests);
            }

            // A revision of 0, or one not newer than the local one, means nothing to apply. For
            // example, local 12 and server 12 returns here.
            if (dto.UserRevision == 0 || context.Revision >= dto.UserRevision)
               return true; // nothing to do

            // Without full data, the raw data may be advanced to the new revision from partial
            // changes. When that succeeds the result is false, which is the only path that returns
            // false.
            if (dto.UserGameData == null)
            {
               // try partial update
               if (context.RawGameData.UpdateOnPartialUserRefresh (dto.UserRevision, dto.UserNormalizationTime))
               {
                  Normalizer.Normalize (context);
                  return false;
               }
            }

            if (dto.UserGameData != null)
            {
               // full refresh
               context.UpdateOnFullUserRefresh (dto.UserGameData);
               // Calls the Apply counterparts of the Purge calls made in InitRequestDto, on top of
               // the data just loaded.
               ApplyRequestChanges (context);
               AppModel.UserNotes.Update (context, dto.UserGameData);
            }

            Normalizer.Normalize (context);
            // Requests notes for known users, alliances and locations that have no note loaded
            // yet.
            LoadNotes (context);

            Log.Warn ("Full User Refresh");
         }

         return true;
      }

      /// <summary>
      /// Counterpart of the Purge calls in InitRequestDto. Read and deleted messages, clicked
      /// buildings and settings are applied to the given user data.
      /// </summary>
      public void ApplyRequestChanges (UserEditContext user)
      {
         user.Messages.ApplyReadMessages ();
         user.Messages.ApplyDeletedMessages ();
         user.Messages.ApplyReadGlobalMessages ();
         user.Sector.ApplyClickedBuildings ();
         user.GameSettings.ApplySettings ();
      }

      /// <summary>
      /// Returns the purged id lists to the local model after a failed request so they can be sent
      /// again. Null lists are skipped.
      /// </summary>
      public void UndoRequestDto (RequestDto dto)
      {
         if (!AppModel.IsActive || dto == null)
            return;

         using (var context = AppModel.EditUser ())
         {
            if (dto.MessagesMarkAsReadIds != null)
               context.Messages.UndoPurgeReadMessages (dto.MessagesMarkAsReadIds);

            if (dto.MessagesRemoveIds != null)
               context.Messages.UndoPurgeDeletedMessages (dto.MessagesRemoveIds);

            if (dto.ClickedResourceBuildingIds != null)
               context.Sector.UndoPurgeClickedBuildings (dto.ClickedResourceBuildingIds);

            if (dto.GlobalMessagesMarkAsReadIds != null)
               context.Messages.UndoPurgeReadGlobalMessages (dto.GlobalMessagesMarkAsReadIds);
         }
      }

      private void LoadNotes (UserEditContext user)
      {
         // Each list keeps only the ids with no note loaded. For example, known users 1, 2 and 3
         // with a note for 2 gives 1 and 3.
         List<long> knownUserId = user.KnownUsers.GetKnownUserIds ().Where (userId => !AppModel.UserNotes.Contains (userId)).ToList ();
         List<long> knownAllianceId = user.KnownUsers.GetKnownAllianceIds ().Where (allianceId => !AppModel.AllianceNotes.Contains (allianceId)).ToList ();
         List<long> knownTowerId = user.KnownUsers.GetKnownLocationIds ().Where (towerId => !AppModel.LocationNotes.Contains (towerId)).ToList ();

         // One GetNotesCmd covers all three kinds, and none is sent when every list is empty.
         if (knownUserId.Count > 0 || knownAllianceId.Count > 0 || knownTowerId.Count > 0)
            new GetNotesCmd (knownUserId, knownAllianceId, knownTowerId, true, true, true).Execute ();
      }

      private bool IsRefreshKnownUserNotesNeeded (DateTime now)
      {
         // If the clock moved backwards, a refresh is forced instead of waiting out a negative
         // gap.
         if (now < KnownUserNotesLastUpdateTime)
            return true;
         TimeSpan delta = new TimeSpan (now.Ticks - KnownUserNotesLastUpdateTime.Ticks);
         // For example, with a timeout of 60000 ms and the last update 59 s ago, the gap is 59000,
         // so no refresh happens; at 60 s it refreshes.
         return delta.TotalMilliseconds >= KnownUserNotesRefreshTimeoutMs;
      }


      private static void UpdateKnownUserIds (IEnumerable<long> prevUserIds, List<long> knownUserIds)
      {
         foreach (long prevUserId in prevUserIds)
            knownUserIds.Remove (prevUserId);
         if (knownUserIds.Count > 0)
            new UserGetNotesCmd (knownUserIds).Execute ();
      }

   }
}
