/*
 * Caches notes about other users by user id and keeps them current. Notes arrive through
 * UserGetNotesCmd, which passes its results to AppModel.UserNotes.Update. Each targeted update
 * finds an existing note under a lock on Notes, changes it in place and then enqueues
 * UserNoteChanged with the id. The PostUpdate override enqueues UserNotesChanged. Queries find
 * notes by social id or map area and classify how a note relates to the current user.
 */
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Common;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using System;
using System.Collections.Generic;
using System.Linq;
using MapRect = Assets.Model.Base.Gameplay.Map.MapRect;

namespace Assets.Model.Gameplay.Users.Notes
{
  public class UserNoteManager : NoteManager<UserNote>
  {
    public EventNoExcept UserNotesChanged = new EventNoExcept("UserNotes.Changed");
    public EventNoExcept<long> UserNoteChanged = new EventNoExcept<long>("UserNotes.UserNoteChanged");

    /// <summary>
    /// Only sends the request; the notes are handled when the command's OnOk runs.
    /// </summary>
    public void Load(List<long> unknownIds)
    {
      new UserGetNotesCmd(unknownIds).Execute();
    }

    public UserNote GetBySocialId(string socialId)
    {
      if (string.IsNullOrEmpty(socialId))
      {
        return null;
      }

      // Ordinal match; the first note with that social id wins, and notes without a social id
      // never match.
      return Get().FirstOrDefault(note => socialId.Equals(note.SocialId));
    }

    public void Update(long id, string sectorName, string sectorAvatar)
    {
      Update(id, note =>
        {
          note.SectorName = sectorName;
          note.SectorAvatar = sectorAvatar;
        });
    }

    public void Update(UserReadContext user, UserGameData gameData)
    {
      Update(user.Id, note =>
      {
        note.Update(gameData);
      });

      // The sector event is enqueued even when no note for this user is cached.
      user.Sector.OnUserInfoChanged.Enqueue();
    }

    public void Update(long id, int characterTypeId)
    {
      Update(id, note => note.CharacterTypeId = characterTypeId);
    }

    /// <summary>
    /// The note keeps a light copy of the effects that are active now.
    /// </summary>
    public void Update(long id, List<EffectItem> effects)
    {
      // Only effects whose state is Active are copied, and the list is rebuilt on every call.
      Update(id, note => note.EffectItems = effects
        .Where(e => e.ActiveState != null && e.ActiveState.StateOrderId == StateEffectOrderId.Active)
        .Select(e => new LightEffectItem { OwnerUserId = e.OwnerUserId, TypeId = e.TypeId, Power = e.ActiveState.Power, Until = e.ActiveState.Until })
        .ToList());
    }

    public void UpdateLevel(long id, int level)
    {
      Update(id, note => note.Level = level);
    }

    public void UpdateRobberyDate(long id, DateTime time)
    {
      Update(id, note => note.LastSectorRobberyDate = time);
    }

    /// <summary>
    /// Every targeted update goes through here. A null action or an id not in the cache does
    /// nothing and raises no event. The action runs under the lock, and UserNoteChanged is enqueued
    /// after the lock is released.
    /// </summary>
    private void Update(long id, Action<UserNote> action)
    {
      if (action == null)
      {
        return;
      }

      lock (Notes)
      {
        UserNote note;
        if (!Notes.TryGetValue(id, out note))
        {
          return;
        }

        action(note);
      }

      UserNoteChanged.Enqueue(id);
    }

    protected override void PostUpdate()
    {
      UserNotesChanged.Enqueue();
    }

    public bool IsSkilledUser(UserNote note)
    {
      return note != null && IsSkilledUser(note.Level, note.RegistrationTime, AppModel.ServerTime.UtcNow);
    }

    /// <summary>
    /// A user is skilled by level alone or by account age in whole calendar days, so registering at
    /// 23:00 and checking at 00:10 the next day counts as one day.
    /// </summary>
    private bool IsSkilledUser(int level, DateTime registrationTime, DateTime now)
    {
      return 
        level >= StaticData.Current.SkilledUserLevel ||
        (now.Date - registrationTime.Date).TotalDays >= StaticData.Current.SkilledUserDays;
    }

    public bool IsUserUnderNoviceProtection(UserNote userNote)
    {
      // Same rule as the experience wrapper's check, but measured against server time.
      return AppModel.Settings.Features.Unit.NoviceProtectionEnabled &&
             (AppModel.ServerTime.UtcNow - (userNote.RegistrationTime)).TotalDays <= StaticData.Current.NoviceUserDays &&
             userNote.Level <= StaticData.Current.NoviceUserLevel;
    }

    public List<UserNote> GetByMapRect(MapRect rect)
    {
      var result = new List<UserNote>();
      lock (Notes)
      {
        foreach (var note in Notes.Values)
        {
          var notePos = note.MapPos;
          // The bounds are inclusive on all four sides, and notes without a position are skipped.
          if (notePos != null &&
              rect.X1 <= notePos.X && notePos.X <= rect.X2 && 
              rect.Y1 <= notePos.Y && notePos.Y <= rect.Y2)
          {
            result.Add(note);
          }
        }
      }

      // The list is new, but the notes in it are the cached objects, so changing them changes the
      // cache.
      return result;
    }

    public UserNote.UserNoteStatus GetUserNoteStatus(long userNoteId)
    {
      UserNote note;
      lock (Notes)
      {
        if (!Notes.TryGetValue(userNoteId, out note))
        {
          // An id not in the cache is reported as unknown.
          return UserNote.UserNoteStatus.UnknownUser;
        }
      }

      return GetUserNoteStatus(note);
    }

    /// <summary>
    /// Own and demo notes (id 0) need no lookup. For other notes the current user's relations are
    /// read once, and the first matching case in a fixed order wins.
    /// </summary>
    public UserNote.UserNoteStatus GetUserNoteStatus(UserNote note)
    {
      bool isOwnNote = note.Id == AppModel.UserId;
      bool isDemoNote = note.Id == 0;
      bool isNoviceUser = false;
      bool isSameAlliance = false;
      bool isKnownMate = false;
      bool isKnownEnemy = false;
      bool isKnownClanEnemy = false;
      bool isKnownFriend = false;

      if (!isOwnNote && !isDemoNote)
      {
        using (var us = AppModel.ReadUserOrUseCurrent())
        {
          isNoviceUser = AppModel.UserNotes.IsUserUnderNoviceProtection(note);

          isKnownMate = us.KnownUsers.IsMate(note.Id);
          isKnownEnemy = us.KnownUsers.IsEnemy(note.Id);
          isKnownClanEnemy = us.KnownUsers.IsClanEnemy(note.Id);
          isKnownFriend = us.KnownUsers.IsFriend(note.Id);

          // Alliance membership counts only when the user is in an alliance with an id; a note
          // with no alliance id never matches.
          if (us.Alliance.UserAllianceId != null && us.Alliance.UserInAlliance)
          {
            isSameAlliance = us.Alliance.UserAllianceId == note.AllianceId;
          }
        }
      }

      var result = UserNote.UserNoteStatus.UnknownUser;

      // Priority: own, demo, ally, enemy, novice, helper, foe, friend. So a known enemy under
      // novice protection shows as Enemy, and a protected novice who is also a friend shows as
      // NewUser.
      if (isOwnNote)
      {
        result = UserNote.UserNoteStatus.ThisUser;
      }
      else if (isDemoNote)
      {
        result = UserNote.UserNoteStatus.DemoUser;
      }
      else if (isSameAlliance)
      {
        result = UserNote.UserNoteStatus.Ally;
      }
      else if (isKnownEnemy)
      {
        result = UserNote.UserNoteStatus.Enemy;
      }
      else if (isNoviceUser)
      {
        result = UserNote.UserNoteStatus.NewUser;
      }
      else if (isKnownMate)
      {
        result = UserNote.UserNoteStatus.Helper;
      }
      else if (isKnownClanEnemy)
      {
        result = UserNote.UserNoteStatus.Foe;
      }
      else if (isKnownFriend)
      {
        result = UserNote.UserNoteStatus.Friend;
      }

      return result;
    }
  }
}
