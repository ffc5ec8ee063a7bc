/*
 * Queues forms and popups that should open on their own when the main scene first loads, and shows
 * them one at a time, moving on as each one closes. The first construction builds the queue in
 * static state: a parsed deep link replaces the default forms, the popups are always added, and
 * everything is ordered by descending priority. OnEnabled subscribes to scene load and to form,
 * popup and alert changes. TryOpen drains the queue until one query opens something, and the close
 * handlers resume it. Once the queue is empty, ConditionsSatisfied is set and every handler
 * unsubscribes. GoToSectorOnMainScene stores a map position that is opened after the first pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.News;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene
{
  public class AutoFirstOpenContext : RefreshableContext
  {
    /// <summary>
    /// Set to true once the queue is empty, so observers can tell the auto-open sequence has
    /// finished.
    /// </summary>
    public readonly BoolProperty ConditionsSatisfied = new BoolProperty();

    /// <summary>
    /// Static, so a request made before any instance exists survives until TryGoToMap consumes it.
    /// </summary>
    private static bool _goToSector;
    private static MapPos _goToMapPos;
    /// <summary>
    /// Static: only the first instance builds the queue, and later instances work on whatever is
    /// left in QueryQueue.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// Per instance: PreventAutoStart sets it and only Reset clears it. While it is set, TryOpen
    /// dequeues nothing.
    /// </summary>
    private bool _autoStartDenied;

    public AutoFirstOpenContext()
    {
      if (_initialized)
        return;

      LogicInit();
    }

    /// <summary>
    /// Shared by all instances. Its emptiness is the completion signal read by
    /// IsConditionsSatisfied, and the IsContains lookups search it.
    /// </summary>
    public static readonly Queue<AutoOpenQuery> QueryQueue = new Queue<AutoOpenQuery>();

    public static bool IsConditionsSatisfied
    {
      get { return QueryQueue.Count == 0; }
    }

    protected void LogicInit()
    {
      QueryQueue.Clear();

      var queries = GetRequiredForms();
      queries = queries.Concat(GetRequiredPopup());
      // OrderByDescending is stable, so equal priorities keep insertion order. With the default
      // queries the order is offer popup 100, news 5, treasure box 4, aggressive pack 3, VIP 2,
      // blue light 1.
      foreach(var q in queries.OrderByDescending(q => q.Priority))
        QueryQueue.Enqueue(q);

      _initialized = true;
    }

    [UsedImplicitly]
    private IEnumerable<AutoOpenQuery> GetRequiredForms()
    {
      // A deep-link query replaces all three default forms but not the popups.
      var parsedQuery = AppViewModel.DeepLink.TryParseQueryFromData();
      if(parsedQuery != null)
        return new[] { parsedQuery };

      return new List<AutoOpenQuery>
      {
        new AutoOpenNewsFormQuery(),
        new AutoOpenTreasureBoxFormQuery(),
        new AutoOpenAgressivePackFormQuery(),
      };
    }

    private IEnumerable<AutoOpenQuery> GetRequiredPopup()
    {
      return new List<AutoOpenQuery>
      {
        new AutoOpenVipPopupQuery(),
        new AutoOpenOfferPopupQuery(),
        new AutoOpenBluelightPopupQuery(),
      };
    }

    protected override void OnEnabled()
    {
      AppViewModel.OnSceneLoaded += TryOpen;
      AppViewModel.Forms.FormsChainOpened.OnChange += CheckClosedForms;
      AppViewModel.Popups.PopupChanged += CheckClosedPopups;
      AppViewModel.Alerts.PopupChanged += CheckClosedPopups;
    }

    protected override void OnDisabled()
    {
      UnSubscribe();
    }

    private void UnSubscribe()
    {
      AppViewModel.OnSceneLoaded -= TryOpen;
      AppViewModel.Forms.FormsChainOpened.OnChange -= CheckClosedForms;
      AppViewModel.Popups.PopupChanged -= CheckClosedPopups;
      AppViewModel.Alerts.PopupChanged -= CheckClosedPopups;
    }

    public void Reset()
    {
      _autoStartDenied = false;
    }

    public void PreventAutoStart()
    {
      _autoStartDenied = true;
      // Emptying the queue makes IsConditionsSatisfied true, so the next close event unsubscribes
      // everything without opening anything.
      QueryQueue.Clear();
    }

    private void TryOpen()
    {
      if(!AppModel.IsActive)
        return;

      // A load of any other scene returns early and stays subscribed, so the next load tries
      // again.
      if(AppViewModel.CurrentScene != SceneId.Main
        && AppViewModel.CurrentScene != SceneId.MainSync)
        return;

      using(var user = AppModel.ReadUserOrUseCurrent())
      {
        TryOpen(user);
        TryGoToMap();
      }

      // Reached only on a main scene, so later scene loads don't restart the sequence; from here
      // on, progress comes only from the close handlers.
      AppViewModel.OnSceneLoaded -= TryOpen;
    }

    /// <summary>
    /// Recursive: dequeues queries until one opens something, then stops so the next one is tried
    /// only after that one closes. Example: if the offer popup and news queries decline, the
    /// recursion reaches the treasure box query; if it opens, three queries remain. When the queue
    /// is empty it reports completion instead.
    /// </summary>
    private void TryOpen(UserReadContext user)
    {
      if(_autoStartDenied)
        return;

      if(IsConditionsSatisfied)
      {
        CheckConditionsSatisfaction();
        return;
      }

      // The query leaves the queue whether it opens or not, so a query that declines is never
      // retried.
      var query = QueryQueue.Dequeue();
      if(query.TryOpen(user))
        return;

      TryOpen(user);
    }

    private void TryGoToMap()
    {
      if(!_goToSector)
        return;

      // Cleared first so the stored position opens the map only once.
      _goToSector = false;
      AppViewModel.MainScene.OpenMap(_goToMapPos, GlobalMapContext.GlobalMapStates.Normal);
    }

    public static void GoToSectorOnMainScene(MapPos mapPos)
    {
      _goToSector = true;
      _goToMapPos = mapPos;
    }

    private void CheckConditionsSatisfaction()
    {
      ConditionsSatisfied.Set(IsConditionsSatisfied);
      if(!ConditionsSatisfied)
        return;

      UnSubscribe();
    }

    private void CheckClosedForms()
    {
      // While a forms chain is still open, the next query must not open on top of it.
      if(!AppModel.IsActive
        || AppViewModel.Forms.FormsChainOpened)
        return;

      if(!IsConditionsSatisfied)
      {
        using(var user = AppModel.ReadUserOrUseCurrent())
          TryOpen(user);
      }
      else
      {
        // Detaches only this handler here; CheckConditionsSatisfaction then detaches the rest.
        AppViewModel.Forms.FormsChainOpened.OnChange -= CheckClosedForms;
        CheckConditionsSatisfaction();
      }
    }

    private void CheckClosedPopups(IPopupState state)
    {
      // Continues only when neither the popup layer nor the alert layer shows anything.
      if(!AppModel.IsActive
        || AppViewModel.Popups.OpenedPopupType != null
        || AppViewModel.Alerts.OpenedPopupType != null
        )
        return;

      if(!IsConditionsSatisfied)
      {
        using(var user = AppModel.ReadUserOrUseCurrent())
          TryOpen(user);
      }
      else
      {
        AppViewModel.Popups.PopupChanged -= CheckClosedPopups;
        AppViewModel.Alerts.PopupChanged -= CheckClosedPopups;
        CheckConditionsSatisfaction();
      }
    }

    /// <summary>
    /// True while a form query of this type is still waiting in the queue; dequeued queries no
    /// longer count, whether they opened or not.
    /// </summary>
    public static bool IsContains(FormType type)
    {
      return QueryQueue.Any(q =>
      {
        var query = q as AutoOpenFormQuery;
        return query != null && query.Type == type;
      });
    }

    public static bool IsContains(PopupType type)
    {
      return QueryQueue.Any(q =>
      {
        var query = q as AutoOpenPopupQuery;
        return query != null && query.Type == type;
      });
    }
  }
}
