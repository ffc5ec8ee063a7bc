/*
 * Exposes read access to the user's raid state held in game data: the raid locations, story
 * progress, the highest won level and how many locations were added today. Every member returns
 * null or zero when the game data has no raid section, so callers get those values rather than
 * exceptions. FilterLocations narrows the locations to a map rectangle. GetCurrentStory combines
 * the static story definitions with the user's completed steps and existing locations to pick the
 * next story that can start. RaidWrapper is the concrete type built from a User.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;
using UnityEngine;
using Assets.ViewModel.Controls.MainScene.Map;

namespace Assets.Model.Gameplay.Raids
{
  public abstract class RaidWrapperReadOnly
  {
    public UserEvent LocationsChanged = new UserEvent("Raids.LocationsChanged");
    public UserEvent<RaidLocation> LocationChanged = new UserEvent<RaidLocation>("Raids.LocationChanged");
    protected UserGameData GameData;

    protected RaidWrapperReadOnly(User user)
    {
      GameData = user.GameData.MustBeUpdatable();
    }

    /// <summary>
    /// Linear search by Id; returns null when there is no raid data or no location has that id.
    /// </summary>
    public RaidLocation this[long raidLocationId]
    {
      get
      {
        return Locations == null ? null : Locations.FirstOrDefault(l => l.Id == raidLocationId);
      }
    }

    public UserRaidStoryData StoryData
    {
      get { return GameData.RaidData != null ? GameData.RaidData.StoryData : null; }
    }

    public IEnumerable<RaidLocation> Locations
    {
      get
      {
        return GameData.RaidData != null 
          ? GameData.RaidData.Locations 
          : null;
      }
    }

    /// <summary>
    /// Raid locations on the map that are not closed yet.
    /// </summary>
    public int GetActiveRaidLocationsCount()
    {
      return Locations == null ? 0 : Locations.Count(l => !l.Closed);
    }

    public int MaxWonLevel
    {
      get { return GameData.RaidData == null ? 0 : GameData.RaidData.MaxWonLevel; }
    }

    public int TodayAddedLocations
    {
      get { return GameData.RaidData == null ? 0 : GameData.RaidData.TodayAddedLocations; }
    }

    public int MaxNewLocationsPerDay
    {
      // A fixed value, not read from game data as TodayAddedLocations is.
      get { return 12; }
    }

    public IEnumerable<RaidLocation> FilterLocations(MapRectStruct rect)
    {
      // An empty list also yields null rather than an empty sequence, so callers must check for
      // null.
      if (GameData.RaidData == null || GameData.RaidData.Locations == null || GameData.RaidData.Locations.Count == 0)
      {
        return null;
      }

      // The query is lazy: the rectangle test runs only when the result is enumerated, over the
      // list as it is at that time.
      var query = GameData.RaidData.Locations.Where(l => rect.Contains(new MapPosStruct(l.MapPos)));
      // The feature flag is read now, at call time; when it is off, locations that carry story
      // info are dropped.
      if (!AppModel.Settings.Features.StoryRaidsEnabled)
      {
        query = query.Where(l => l.StoryInfo == null);
      }
      return query;
    }

    public int GetCompletedStep(int storyId)
    {
      if (StoryData == null)
      {
        return 0;
      }

      UserStoryInfo info;
      if (!StoryData.StoryInfoById.TryGetValue(storyId, out info))
      {
        return 0;
      }

      return info.CompletedStep;
    }

    /// <summary>
    /// Walks the static story types in their static order and returns the first one whose next step
    /// can start now. A step can start when its StartLevel is at most MaxWonLevel + 1. For example,
    /// with MaxWonLevel 4 a step starting at 5 qualifies, because 5 &lt; 5 is false, while a step
    /// starting at 6 is skipped.
    /// </summary>
    public RaidLocationStoryType GetCurrentStory()
    {
      if (GameData.RaidData == null)
      {
        return null;
      }

      var maxWonLevel = GameData.RaidData.MaxWonLevel;
      foreach (var storyType in StaticData.Current.RaidLocationStoryTypes)
      {
        var steps = storyType.Steps;
        if (steps.Count == 0 || maxWonLevel + 1 < steps[0].StartLevel)
        {
          continue;
        }
        var completedStep = GetCompletedStep(storyType.StoryId);
        // The story is finished when the completed step is its last step.
        if (completedStep == steps.Last().StepId)
        {
          continue;
        }
        var nextStep = storyType.GetNextStep(completedStep);
        if (nextStep != null && maxWonLevel + 1 < nextStep.StartLevel)
        {
          continue;
        }
        // Skips a story whose next step already has a location on the map, so the same step is not
        // offered twice.
        if (GameData.RaidData.Locations != null && GameData.RaidData.Locations.Any(l => l.StoryInfo != null && l.StoryInfo.StoryId == storyType.StoryId && l.StoryInfo.StepId == nextStep.StepId))
        {
          continue;
        }
        return storyType;
      }
      return null;
    }
  }

  public class RaidWrapper : RaidWrapperReadOnly
  {
    public RaidWrapper(User user)
      : base(user)
    {
    }
  }
}
