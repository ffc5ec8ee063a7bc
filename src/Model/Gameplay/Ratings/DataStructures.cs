/*
 * Holds the client's cached rating data and the shapes it is read from. RatingManager keeps three
 * lock-guarded maps (tops by period and rating type, per-user ratings by period, prizes by rating
 * type) and a fourth map of tournament prizes by prototype. It also keeps position, points and
 * update time for global mission and PvP standings. Server replies arrive as RatingOutput or
 * UserRatingsOutput: tops are merged entry by entry into what is cached, and
 * UserRatings.FromOutput splits one UserRatingsOutput into one snapshot per period. League rating
 * ids are built arithmetically as prototype id times 100 plus an offset.
 */
using UserPrize = Assets.Model.Base.Gameplay.Common.UserPrize;
using BonusScale = Assets.Model.Base.Gameplay.Quests.BonusScale;
using TournamentPrize = Assets.Model.Base.Gameplay.Ratings.Tournaments.TournamentPrize;
namespace Assets.Model.Gameplay.Ratings
{
  using Assets.Model.Gameplay.Alliances.Notes;
  using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
  using Assets.Model.Gameplay.Users.Notes;
  using Assets.Serialization;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// One row of a rating top; Merge matches rows by EntityId, so an incoming row for an entity
  /// already cached replaces that row.
  /// </summary>
  public class RatingItem
  {
    [Json("u")]
    public long EntityId;

    [Json("o")]
    public long? ObjId;

    [Json("p")]
    public long Points;
  }

  public class RatingManager
  {
    /// <summary>
    /// Number of leagues per prototype; sizes the arrays built by GetGlobalMissionRatingIds,
    /// GetTournamentsAllianceRatingIds and GetPvpRatingIds.
    /// </summary>
    public const int LeaguesCount = 6;

    /// <summary>
    /// Period, then rating type, then top. The map also serves as the lock object in UpdateTime, so
    /// both week times are set together under the same lock as top changes.
    /// </summary>
    private readonly Dictionary<RatingPeriod, Dictionary<RatingType, RatingTop>> _tops;

    /// <summary>
    /// Period, then user id, then that user's ratings for the period; Update(userId, ...) writes
    /// all three periods for a user in one call.
    /// </summary>
    private readonly Dictionary<RatingPeriod, Dictionary<long, UserRatings>> _userRatings;

    private readonly Dictionary<RatingType, List<UserPrize>> _prizes;

    private readonly Dictionary<int, TournamentPrize> _tournamentPrizes = new Dictionary<int, TournamentPrize>();

    public readonly TimeSpan UserRatingUpdateTimeout = TimeSpan.FromMinutes(10);

    public RatingManager()
    {
      _tops = new Dictionary<RatingPeriod, Dictionary<RatingType, RatingTop>>();
      _userRatings = new Dictionary<RatingPeriod, Dictionary<long, UserRatings>>();
      _prizes = new Dictionary<RatingType, List<UserPrize>>();
    }

    public DateTime? ThisWeekRatingTime { get; private set; }

    public DateTime? LastWeekRatingTime { get; private set; }

    public DateTime? LastGlobalMissionUpdate { get; private set; }

    public int GlobalMissionRatingPosition { get; private set; }

    public long GlobalMissionRatingPoints { get; private set; }

    public DateTime? LastPvpUpdate { get; private set; }

    public int PvpRatingPosition { get; private set; }

    public long PvpRatingPoints { get; private set; }

    /// <summary>
    /// Null when either the period or the user has no entry; only the lookups are locked, and the
    /// object returned is the stored instance.
    /// </summary>
    public UserRatings this[long userId, RatingPeriod period]
    {
      get
      {
        UserRatings result = null;
        lock (_userRatings)
        {
          Dictionary<long, UserRatings> tops;
          _userRatings.TryGetValue(period, out tops);
          if (tops != null)
            tops.TryGetValue(userId, out result);
        }

        return result;
      }
    }

    /// <summary>
    /// Null when nothing was cached for the pair; the result is the cached RatingTop itself, whose
    /// Items later Update calls can replace through Merge.
    /// </summary>
    public RatingTop this[RatingPeriod preiod, RatingType type]
    {
      get
      {
        RatingTop result = null;
        lock (_tops)
        {
          Dictionary<RatingType, RatingTop> tops;
          _tops.TryGetValue(preiod, out tops);
          if (tops != null)
            tops.TryGetValue(type, out result);
        }

        return result;
      }
    }

    /// <summary>
    /// Returns the stored list itself, or null when no prizes were set for the type; the lock
    /// covers the lookup only.
    /// </summary>
    public List<UserPrize> GetPrizes(RatingType ratingType)
    {
      lock (_prizes)
      {
        List<UserPrize> result;
        _prizes.TryGetValue(ratingType, out result);
        return result;
      }
    }

    public UserPrize GetPrize(RatingType ratingType, int position)
    {
      var prizes = GetPrizes(ratingType);
      // Position is zero-based: with three prizes, positions 0 to 2 return a prize, while 3 or -1
      // return null.
      return prizes != null && position >= 0 && position < prizes.Count ? prizes[position] : null;
    }

    public RatingType AllianceRatingType
    {
      get
      {
        // Towers off gives AllianceLevel whatever the influence flag says; towers on gives
        // AllianceInfluence when influence is enabled, else AllianceTerritory.
        return AppModel.Settings.Features.TowersEnabled
                 ? AppModel.Settings.Features.Alliance.InfluenceEnabled
                     ? RatingType.AllianceInfluence
                     : RatingType.AllianceTerritory
                 : RatingType.AllianceLevel;
      }
    }

    public void UpdateGlobalMission(int position, long points)
    {
      // The update time is taken from AppModel.ServerTime rather than the device clock.
      GlobalMissionRatingPosition = position;
      GlobalMissionRatingPoints = points;
      LastGlobalMissionUpdate = AppModel.ServerTime.UtcNow;
    }

    public void UpdatePvp(int position, long points)
    {
      PvpRatingPosition = position;
      PvpRatingPoints = points;
      LastPvpUpdate = AppModel.ServerTime.UtcNow;
    }

    public void UpdatePrizes(RatingType type, List<UserPrize> prizes)
    {
      lock (_prizes)
        _prizes[type] = prizes;
    }

    /// <summary>
    /// Week times go first, then the tops are merged under the given period, then the user and
    /// alliance notes are passed on to the shared note stores.
    /// </summary>
    public void Update(RatingPeriod period, RatingOutput commandOutput)
    {
      // Both times are overwritten, including with null when the reply omits them.
      UpdateTime(commandOutput.LastWeekRatingTime, commandOutput.ThisWeekRatingTime);
      Update(period, commandOutput.Tops);
      AppModel.UserNotes.Update(commandOutput.UserNotes);
      AppModel.UserNotes.Update(commandOutput.AllianceOwners);
      AppModel.AllianceNotes.Update(commandOutput.UserAlliances);
      AppModel.AllianceNotes.Update(commandOutput.AllianceNotes);
    }

    public void UpdateTime(DateTime? lastWeek, DateTime? thisWeek)
    {
      lock (_tops)
      {
        LastWeekRatingTime = lastWeek;
        ThisWeekRatingTime = thisWeek;
      }
    }

    /// <summary>
    /// For a new period or a new type, addedTop itself becomes the cached top. For a type already
    /// cached, only its rows are merged in; addedTop's StartPosition and ItemPositions are not
    /// copied.
    /// </summary>
    public void Update(RatingPeriod period, RatingType type, RatingTop addedTop)
    {
      lock (_tops)
      {
        Dictionary<RatingType, RatingTop> tops;
        if (!_tops.TryGetValue(period, out tops))
          _tops.Add(period, new Dictionary<RatingType, RatingTop> {{type, addedTop}});
        else
        {
          RatingTop top;
          if (tops.TryGetValue(type, out top))
            Merge(top, addedTop);
          else
            tops.Add(type, addedTop);
        }
      }
    }

    public void Update(long userId, UserRatingsOutput commandResult)
    {
      lock (_userRatings)
      {
        // Values 0, 1 and 2 are cast to RatingPeriod. FromOutput throws ArgumentException for any
        // of them that is not LastWeek, ThisWeek or AllTime, and periods handled before the throw
        // stay stored.
        for (int i = 0; i < 3; ++i)
        {
          var period = (RatingPeriod) i;
          var ratings = UserRatings.FromOutput(period, commandResult);
          Dictionary<long, UserRatings> dict;
          if (_userRatings.TryGetValue(period, out dict))
            dict[userId] = ratings;
          else
            _userRatings.Add(period, new Dictionary<long, UserRatings> {{userId, ratings}});
        }
      }
    }

    public void Update(RatingPeriod period, Dictionary<RatingType, RatingTop> tops)
    {
      // A reply without tops changes nothing here; the caller's time and note updates still run.
      if (tops == null)
        return;

      foreach (var top in tops)
        Update(period, top.Key, top.Value);
    }

    /// <summary>
    /// Incoming rows replace cached rows with the same EntityId in place, and unmatched rows are
    /// appended in incoming order. Example: cached [A:10, B:8] with incoming [B:12, C:5] gives
    /// [A:10, B:12, C:5]; rows are not re-sorted by points.
    /// </summary>
    private void Merge(RatingTop @this, RatingTop other)
    {
      if (other.Items == null)
        return;

      if (@this.Items == null)
      {
        @this.Items = new List<RatingItem>();
        // Reached only when the cached top had no rows; ItemPositions starts empty and is not
        // filled for the merged rows.
        @this.ItemPositions = new List<int>();
      }

      // The result is built in a new list and assigned at the end, so a list obtained earlier from
      // Items keeps its old contents.
      var items = new List<RatingItem>(@this.Items);
      foreach (var otherItem in other.Items)
      {
        var index = items.FindIndex(i => i.EntityId == otherItem.EntityId);
        if (index < 0)
          items.Add(otherItem);
        else
          items[index] = otherItem;
      }

      @this.Items = items;
    }

    /// <summary>
    /// Each map is cleared under its own lock in turn; the week times and the global mission and
    /// PvP values keep their values.
    /// </summary>
    public void Clear()
    {
      lock (_tops)
        _tops.Clear();

      lock (_userRatings)
        _userRatings.Clear();

      lock (_prizes)
        _prizes.Clear();

      lock (_tournamentPrizes)
        _tournamentPrizes.Clear();
    }

    public RatingType GetPvpRatingId(int prototypeId, int leagueId)
    {
      // Example: prototype 7 with league 3 gives (RatingType)703.
      return (RatingType) (prototypeId * 100 + leagueId);
    }

    public RatingType GetGlobalMissionRatingId(int prototypeId, int leagueId)
    {
      // Same formula as GetPvpRatingId: prototype 7 with league 3 gives 703.
      return (RatingType) (prototypeId * 100 + leagueId);
    }

    public RatingType[] GetGlobalMissionRatingIds(int prototypeId)
    {
      var result = new RatingType[LeaguesCount];

      // Leagues are passed one-based, so prototype 7 yields 701 to 706.
      for (int i = 0; i < LeaguesCount; ++i)
        result[i] = GetGlobalMissionRatingId(prototypeId, i + 1);

      return result;
    }

    /// <summary>
    /// A tournament's personal leagues are numbered like the global mission's, 1 to 6.
    /// </summary>
    public RatingType[] GetUserLeagueRatingIds(int prototypeId)
    {
      return GetGlobalMissionRatingIds(prototypeId);
    }

    // The offsets below (alliance leagues +10, group leagues +20, super league +30, one alliance's
    // members +40) are this build's choice; no copy holds them.
    public RatingType[] GetTournamentsAllianceRatingIds(int prototypeId)
    {
      var result = new RatingType[LeaguesCount];
      for (int i = 0; i < LeaguesCount; ++i)
        result[i] = GetGlobalMissionRatingId(prototypeId, 10 + i + 1);
      return result;
    }

    public int GetUserGroupLeagueRatingId(int prototypeId, int leagueId)
    {
      // Returns a plain int, not a RatingType: prototype 7 with league 2 gives 722.
      return prototypeId * 100 + 20 + leagueId;
    }

    public int GetSuperLeagueRatingId(int prototypeId)
    {
      // Prototype 7 gives 730.
      return prototypeId * 100 + 30;
    }

    /// <summary>
    /// The members of the user's own alliance; only that alliance's top is ever asked for.
    /// </summary>
    public int GetAllianceUsersRatingId(int prototypeId, long allianceId)
    {
      // The result depends only on prototypeId: prototype 7 gives 740 for any allianceId.
      return prototypeId * 100 + 40;
    }

    public void UpdateTournamentPrize(int prototypeId, TournamentPrize prize)
    {
      // Replaces any prize stored earlier for the prototype.
      lock (_tournamentPrizes)
        _tournamentPrizes[prototypeId] = prize;
    }

    /// <summary>
    /// The bonuses of a one-based personal league, or null before GetTournamentRatingBonusesCmd
    /// has brought them.
    /// </summary>
    public BonusScale GetTournamentUserPrize(int prototypeId, int leagueId)
    {
      var prize = GetTournamentPrize(prototypeId);
      return prize != null ? GetByOneBasedId(prize.UserRatingToBonuses, leagueId) : null;
    }

    public BonusScale GetTournamentAlliancePrize(int prototypeId, int leagueId)
    {
      var prize = GetTournamentPrize(prototypeId);
      // Same one-based lookup as the personal league, over the alliance league bonuses; null when
      // the prize or the league is missing.
      return prize != null ? GetByOneBasedId(prize.AllianceRatingToBonuses, leagueId) : null;
    }

    public BonusScale GetTournamentGroupPrize(int prototypeId, int groupId)
    {
      var prize = GetTournamentPrize(prototypeId);
      var group = prize != null ? GetByOneBasedId(prize.GroupRatingBonuses, groupId) : null;
      // Group entries wrap their bonuses. Null comes back when the prize, the group at that
      // one-based index, or its bonuses are missing.
      return group != null ? group.Bonuses : null;
    }

    private TournamentPrize GetTournamentPrize(int prototypeId)
    {
      TournamentPrize prize;
      lock (_tournamentPrizes)
        _tournamentPrizes.TryGetValue(prototypeId, out prize);
      return prize;
    }

    private static T GetByOneBasedId<T>(List<T> items, int id) where T : class
    {
      // Id 1 maps to index 0: with four items, ids 1 to 4 are valid, and 0 or 5 give null.
      return items != null && id >= 1 && id <= items.Count ? items[id - 1] : null;
    }

    public RatingType[] GetPvpRatingIds(int prototypeId)
    {
      var result = new RatingType[LeaguesCount];

      // Leagues here start at 0, unlike GetGlobalMissionRatingIds: prototype 7 yields 700 to 705
      // through the global mission formula.
      for (int i = 0; i < LeaguesCount; ++i)
        result[i] = GetGlobalMissionRatingId(prototypeId, i);

      return result;
    }
  }


  /// <summary>
  /// Reply of a rating command: week boundaries, tops by type, and notes on the users and alliances
  /// the tops name; RatingManager.Update forwards the notes to the note stores.
  /// </summary>
  public class RatingOutput
  {
    [Json("c")]
    public DateTime? ThisWeekRatingTime;

    [Json("l")]
    public DateTime? LastWeekRatingTime;

    [Json("t")]
    public Dictionary<RatingType, RatingTop> Tops;

    [Json("u")]
    public List<UserNote> UserNotes;

    [Json("x")]
    public List<AllianceNote> UserAlliances;

    [Json("a")]
    public List<AllianceNote> AllianceNotes;

    [Json("o")]
    public List<UserNote> AllianceOwners;
  }

  /// <summary>
  /// Items is the page of rows. StartPosition and ItemPositions are kept only from the first top
  /// stored for a period and type, because Merge rewrites Items alone.
  /// </summary>
  public class RatingTop
  {
    [Json("t")]
    public List<RatingItem> Items;

    [Json("p")]
    public int StartPosition;

    [Json("i")]
    public List<int> ItemPositions;
  }

  /// <summary>
  /// Winners for one rating date, with RatingItem rows grouped under an int key rather than a
  /// RatingType.
  /// </summary>
  public class RatingWinners
  {
    [Json("d")]
    public DateTime? RatingDate;

    [Json("t")]
    public Dictionary<int, List<RatingItem>> Tops;
  }

  /// <summary>
  /// Each of the four UserRating values carries last-week, this-week and all-time figures;
  /// UserRatings.FromOutput picks one period's place and points from each.
  /// </summary>
  public class UserRatingsOutput
  {
    [Json("a")]
    public UserRating AttackerRating;

    [Json("d")]
    public UserRating DefenderRating;

    [Json("r")]
    public UserRating RobberRating;

    [Json("b")]
    public UserRating RaidsRating;
  }

  public class UserRating
  {
    [Json("o")]
    public long LastWeekPoints;

    [Json("a")]
    public int LastWeekPlace;

    [Json("n")]
    public long AllTimePoints;

    [Json("e")]
    public int AllTimePlace;

    [Json("p")]
    public long ThisWeekPoints;

    [Json("l")]
    public int ThisWeekPlace;
  }

  public class UserRatingEntity
  {
    public long Points { get; set; }

    public int Place { get; set; }
  }

  /// <summary>
  /// One period's place and points for a user's four categories, created only through FromOutput.
  /// </summary>
  public class UserRatings
  {
    /// <summary>
    /// The four entities must exist before the initializers in the FromOutput helpers run. Those
    /// nested initializers set Place and Points on these objects rather than assigning new ones, so
    /// without them they would throw NullReferenceException. LastUpdateTime records server time at
    /// creation.
    /// </summary>
    private UserRatings()
    {
      AttackerRating = new UserRatingEntity();
      DefenderRating = new UserRatingEntity();
      RobberRating = new UserRatingEntity();
      RaidsRating = new UserRatingEntity();

      LastUpdateTime = AppModel.ServerTime.UtcNow;
    }

    public UserRatingEntity AttackerRating { get; private set; }

    public UserRatingEntity DefenderRating { get; private set; }

    public UserRatingEntity RobberRating { get; private set; }

    public UserRatingEntity RaidsRating { get; private set; }

    public DateTime? LastUpdateTime { get; private set; }

    /// <summary>
    /// Throws ArgumentException for any period other than the three handled; each helper needs all
    /// four ratings in commandResult to be non-null.
    /// </summary>
    public static UserRatings FromOutput(RatingPeriod period, UserRatingsOutput commandResult)
    {
      switch (period)
      {
        case RatingPeriod.LastWeek:
          return FromOutputLastTime(commandResult);
        case RatingPeriod.ThisWeek:
          return FromOutputThisTime(commandResult);
        case RatingPeriod.AllTime:
          return FromOutputAllTime(commandResult);
        default:
          throw new ArgumentException("unknown rating period", "period");
      }
    }

    static UserRatings FromOutputAllTime(UserRatingsOutput result)
    {
      return new UserRatings
             {
               AttackerRating =
                 {
                   Place = result.AttackerRating.AllTimePlace,
                   Points = result.AttackerRating.AllTimePoints,
                 },
               DefenderRating =
                 {
                   Place = result.DefenderRating.AllTimePlace,
                   Points = result.DefenderRating.AllTimePoints,
                 },
               RobberRating =
                 {
                   Place = result.RobberRating.AllTimePlace,
                   Points = result.RobberRating.AllTimePoints,
                 },
               RaidsRating =
                 {
                   Place = result.RaidsRating.AllTimePlace,
                   Points = result.RaidsRating.AllTimePoints,
                 }
             };
    }

    static UserRatings FromOutputThisTime(UserRatingsOutput result)
    {
      return new UserRatings
             {
               AttackerRating =
                 {
                   Place = result.AttackerRating.ThisWeekPlace,
                   Points = result.AttackerRating.ThisWeekPoints,
                 },
               DefenderRating =
                 {
                   Place = result.DefenderRating.ThisWeekPlace,
                   Points = result.DefenderRating.ThisWeekPoints,
                 },
               RobberRating =
                 {
                   Place = result.RobberRating.ThisWeekPlace,
                   Points = result.RobberRating.ThisWeekPoints,
                 },
               RaidsRating =
                 {
                   Place = result.RaidsRating.ThisWeekPlace,
                   Points = result.RaidsRating.ThisWeekPoints,
                 }
             };
    }

    static UserRatings FromOutputLastTime(UserRatingsOutput result)
    {
      return new UserRatings
             {
               AttackerRating =
                 {
                   Place = result.AttackerRating.LastWeekPlace,
                   Points = result.AttackerRating.LastWeekPoints,
                 },
               DefenderRating =
                 {
                   Place = result.DefenderRating.LastWeekPlace,
                   Points = result.DefenderRating.LastWeekPoints,
                 },
               RobberRating =
                 {
                   Place = result.RobberRating.LastWeekPlace,
                   Points = result.RobberRating.LastWeekPoints,
                 },
               RaidsRating =
                 {
                   Place = result.RaidsRating.LastWeekPlace,
                   Points = result.RaidsRating.LastWeekPoints,
                 }
             };
    }
  }
}
