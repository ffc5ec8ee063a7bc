/*
 * A compact, serializable record of a user as other players see it: ids, level, sector name and
 * avatar, map position, alliance, VIP level, robbery date and active effects. The JSON keys are
 * short codes, so renaming a field keeps its key, while changing a key changes what is read and
 * written. The constructor fills the identity fields from a full User, and Update refreshes the
 * rest from game data.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Effects;
using MapStateId = Assets.Model.Base.Gameplay.Map.MapStateId;
using System;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Users.Notes
{
  public class UserNote : INote
  {
    /// <summary>
    /// The values are numbered explicitly; UserNoteManager.GetUserNoteStatus picks one and falls
    /// back to UnknownUser.
    /// </summary>
    public enum UserNoteStatus
    {
      ThisUser = 0, DemoUser = 1,
      Ally = 2, Helper = 3, Enemy = 4,
      Foe = 5, Friend = 6, NewUser = 7,
      UnknownUser = 8,
    }

    [Json("i")]
    public long Id { get; set; }

    [Json("g")]
    public int SegmentId;

    [Json("v")]
    public long Revision;

    [Json("s")]
    public string SocialId;

    [Json("p")]
    public string PhotoUrl;

    [Json("r")]
    public DateTime RegistrationTime;

    [Json("l")]
    public int Level;

    [Json("a")]
    public string SectorName;

    [Json("u")]
    public string SectorAvatar;

    [Json("m")]
    public MapPos MapPos;

    [Json("x")]
    public long? AllianceId;

    [Json("y")]
    public AllianceMemberRankId? AllianceRankId;

    /// <summary>
    /// Уровень ВИП или его отсутствие
    /// </summary>
    [Json("av")]
    public int? ActiveVipLevel;

    [Json("k")]
    public DateTime? LastSectorRobberyDate;

    /// <summary>
    /// Улучшение внешности сектора игрока
    /// </summary>
    [Json("si")]
    public int SectorSkinId = -1;

    [Json("ms")]
    public MapStateId MapStateId;

    [Json("ct")]
    public int CharacterTypeId;

    /// <summary>
    /// Update does not touch this list; UserNoteManager fills it with light copies of active
    /// effects.
    /// </summary>
    [Json("ef")]
    public List<LightEffectItem> EffectItems;

    public UserNote(User user, int segmentId)
    {
      Id = user.Id;
      SegmentId = segmentId;
      SocialId = user.SocialData.SocialId;
      Update(user.GameData);
    }

    /// <summary>
    /// Refreshes everything taken from game data and leaves Id, SegmentId, SocialId, EffectItems
    /// and SectorSkinId as they were.
    /// </summary>
    public void Update(UserGameData gameData)
    {
      Revision = gameData.Revision;
      RegistrationTime = gameData.CommonData.RegistrationTime;
      Level = gameData.Account.Level;
      SectorName = gameData.Sector.Name;
      SectorAvatar = gameData.Sector.Avatar;
      MapPos = gameData.MapPos;
      AllianceId = gameData.AllianceData.AllianceId;
      AllianceRankId = gameData.AllianceData.RankId;
      LastSectorRobberyDate = gameData.WorldData.LastSectorRobberyDate;
      MapStateId = gameData.MapStateId;
      // Without character data the previous CharacterTypeId is kept.
      if (gameData.CharacterData != null)
      {
        CharacterTypeId = gameData.CharacterData.TypeId;
      }
      // VIP level is only set while a VIP state is active; otherwise it is cleared.
      if (gameData.VipData != null && gameData.VipData.ActiveState != null)
      {
        ActiveVipLevel = gameData.VipData.VipLevel;
      }
      else
      {
        ActiveVipLevel = null;
      }
    }
  }
}
