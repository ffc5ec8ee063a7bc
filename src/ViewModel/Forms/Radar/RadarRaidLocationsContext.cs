/*
 * Shows raid locations for the radar's raid tab: open locations that have a type, minus story
 * raids when that feature is off. They are ordered by level from high to low, with story locations
 * moved to the front. The list follows the raids' locations-changed event. While no raid location
 * exists, normalized ticks keep a countdown to the next day in Time. Once locations appear, the
 * ticks are turned off and the list is refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.DropDown;
using Assets.ViewModel.Forms.CommandCenter.Locations;

namespace Assets.ViewModel.Forms.Radar
{
  public class RadarRaidLocationsContext : RefreshableContext
  {
    UserRef<SceneObject> _sceneObjectRef;

    public readonly Collection<RaidLocationContext> Collection = new Collection<RaidLocationContext>();

    public readonly StringProperty SearchRadius = new StringProperty();

    public readonly IntProperty FoundCount = new IntProperty();

    public readonly BoolProperty NoRaidLocations = new BoolProperty();

    public readonly BoolProperty UpdateLocationsTimeVisibility = new BoolProperty();

    public readonly StringProperty Time = new StringProperty();

    public void Set(UserRef<SceneObject> soRef)
    {
      // Passing the same reference again causes no refresh.
      if(_sceneObjectRef == soRef)
      {
        return;
      }

      _sceneObjectRef = soRef;
      MarkAsDirty();
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(user.Raids.LocationsChanged);

      // Ticks are enabled only while no raid location exists, and RefreshOnNormalized turns them
      // off itself.
      if (!LocationsHelper.CheckRaidLocationExistance(user))
      {
        Subscriber.EnableOnNormalized();
      }
    }

    protected override void Refresh(UserReadContext user)
    {
      // Nothing is built until a building reference is set through Set.
      if (_sceneObjectRef.IsNull)
      {
        return;
      }
      var sceneObject = _sceneObjectRef.Get(user);
      var buildingLevelInfo = sceneObject.GetBuildingLevelInfo();
      if (buildingLevelInfo == null)
      {
        return;
      }
      var radarRadius = buildingLevelInfo.MineRadarRadius;
      // A missing radius is shown as 0.
      SearchRadius.Set(Localizer.Instance.Localize("forms-radar-rangeValue", radarRadius.HasValue ? radarRadius.Value : 0));

      // A null locations list is treated as empty, and closed or untyped locations are left out.
      var raidLocations = (user.Raids.Locations == null
                      ? Enumerable.Empty<RaidLocation>()
                      : user.Raids.Locations.Where(loc => !loc.Closed && loc.Type != null));

      if (!AppModel.Settings.Features.StoryRaidsEnabled)
      {
        raidLocations = raidLocations.Where(loc => loc.StoryInfo == null);
      }

      // Materialised with ToList because SortLocations removes entries from the list while walking
      // it.
      raidLocations = SortLocations(user, raidLocations.OrderByDescending(loc => loc.Level).ToList());

      Collection.Set(raidLocations, l => new RaidLocationContext().Set(user, l));
      FoundCount.Set(Collection.Count);
      NoRaidLocations.Set(FoundCount == 0);
      // The next-day countdown label is shown only for an empty list when the user has a map
      // position.
      UpdateLocationsTimeVisibility.Set(FoundCount == 0 && user.MapPos != null);
    }

    private List<RaidLocation> SortLocations(UserReadContext user, IList<RaidLocation> raidLocations)
    {
      // At most two story locations are moved to the front.
      RaidLocation storyLocationLeft = null;
      RaidLocation storyLocationRight = null;

      if (AppModel.Settings.Features.StoryRaidsEnabled)
      {
        // Keeps the opened story quests that have a raid-location completion carrying both a story
        // id and a step id.
        var storyQuestStates =
          user.Quests.GetOpenedStoryQuests().Where(state => state.Completions.Any(completion =>
            completion.RaidLocation != null &&
            completion.RaidLocation.StoryId.HasValue && completion.RaidLocation.StepId.HasValue)).ToList();

        for (int index = 0; index < raidLocations.Count; index++)
        {
          var raidLocation = raidLocations[index];

          if (IsCurrentStory(user, storyQuestStates, raidLocation))
          {
            // A current-story location fills the left slot first, then the right; any later one
            // replaces the right.
            if (storyLocationLeft == null)
            {
              storyLocationLeft = raidLocation;
            }
            else
            {
              storyLocationRight = raidLocation;
            }
            raidLocations.Remove(raidLocation);
            // Steps back after Remove so the element shifted into this index is not skipped.
            index--;
          }
          else if (raidLocation.StoryInfo != null)
          {
            // A story location outside the current quests is moved only while the left slot is
            // empty; otherwise it keeps its level order. For example, [C non-current story, A
            // current story, B plain] gives [C, A, B], while [A, B, C] stays [A, B, C].
            if (storyLocationLeft != null)
            {
              continue;
            }
            storyLocationLeft = raidLocation;
            raidLocations.Remove(raidLocation);
            index--;
          }
        }
      }

      var locationsList = new List<RaidLocation>();
      if (storyLocationLeft != null)
      {
        locationsList.Add(storyLocationLeft);
        if (storyLocationRight != null)
        {
          locationsList.Add(storyLocationRight);
        }
      }

      locationsList.AddRange(raidLocations);

      return locationsList;
    }

    private bool IsCurrentStory(UserReadContext user, List<QuestState> storyQuestStates, RaidLocation raidLocation)
    {
      if (raidLocation.StoryInfo == null)
      {
        return false;
      }

      return storyQuestStates.Any(s =>
      {
        QuestCompletionRaidLocation completionLocation =
          s.Completions.First(c => c.RaidLocation != null).RaidLocation;

        return completionLocation.StoryId == raidLocation.StoryInfo.StoryId && completionLocation.StepId == raidLocation.StoryInfo.StepId;
      });
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      // The countdown is refreshed on every tick.
      Time.Set(DateFormatHelper.GetDateTimeString(LocationsHelper.GetTimeLeftToNextday(user), DateFormatModes.Full, false, false));

      if (!LocationsHelper.CheckRaidLocationExistance(user))
      {
        return;
      }

      // Once a raid location exists, the ticks stop and the list is rebuilt.
      Subscriber.DisableOnNormalized();
      MarkAsDirty();
    }
  }
}
