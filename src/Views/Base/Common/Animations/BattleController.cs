/*
 * Builds and runs a battle animation scene. After a startup delay it asks the battle context to
 * create battle data. It then creates one child object per sub-battle, loads unit prefabs for both
 * sides, lays them out on the field, builds each unit's animation schedule and starts every
 * sub-battle. Sub-battles report back through events: finishes are counted until all are done,
 * fatalities apply damage across all sub-battles, and UI refreshes recompute troop totals into the
 * context. The left side is the player's side, so attacker and defender lists swap places by
 * YouIsAttacker. The context's play event reruns the whole setup after Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Base;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Animations;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using UnityEngine;
using Assets.Dependencies.Logging;
using CharacterInfo = Assets.Model.Base.Gameplay.Static.Data.CharacterInfo;
using Assets.Model.Gameplay.Static;
using Assets.Model;

namespace Assets.Views.Base.Common.Animations {
    public class BattleController : MonoBehaviour {
        private const string BattlesGameObjectName = "Battles";
        /// <summary>
        /// Formatted with the sub-battle index, giving names such as "SubBattle_0" and
        /// "SubBattle_1".
        /// </summary>
        private const string SubBattleGameObjectName = "SubBattle_{0}";

        public BattleView BattleView;

        public BattleHeroesController HeroesController;
        public BattlegroundPoints PositionPoints;
        public UiBattleConfig UiConfig;
        public BattleViewParameters ViewParameters;

        //Editor
        /// <summary>
        ///  Путь к папке с юнитами. Для корректного обращения прикрутить к строке String.Format(this.UnitsPrefabsDirectoryPath, typeId)
        /// </summary>
        public string UnitsPrefabsDirectoryPath;

        // Units
        private readonly List<GameObject> _attackerArmy = new List<GameObject>();
        /// <summary>
        /// Unit objects from all sub-battles, filled by InstantiateUnits and destroyed by Clear;
        /// LeftArmy and RightArmy return these same lists, so adding through them fills these.
        /// </summary>
        private readonly List<GameObject> _defenderArmy = new List<GameObject>();

        /// <summary>
        /// Root object parented to this transform that holds one child per sub-battle; destroying
        /// it in Clear takes the sub-battle objects with it.
        /// </summary>
        private GameObject _battlesGameObject;
        /// <summary>
        /// Counts OnFinish calls from sub-battles and is reset by Clear before each run.
        /// </summary>
        private int _finishCounter;
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private List<SubBattleController> _subBattles = new List<SubBattleController>();

        public event Action OnBattleFinished;

        /// <summary>
        /// The left side is the player's: the attacker army when the player attacks, otherwise the
        /// defender army, with RightArmy as the opposite list.
        /// </summary>
        public List<GameObject> LeftArmy { get { return this.Context.YouIsAttacker ? this._attackerArmy : this._defenderArmy; } }
        public List<GameObject> RightArmy { get { return this.Context.YouIsAttacker ? this._defenderArmy : this._attackerArmy; } }

        public BattleContext Context { get { return this.BattleView.Context; } }

        // Use this for initialization
        public System.Collections.IEnumerator Start() {
            // The first run happens only after BattleStartingDelay; subscribing to OnPlay
            // afterwards lets the context request replays that rebuild everything.
            yield return new WaitForSeconds (this.UiConfig.BattleStartingDelay);
            this.InitAndPlay();
            this.Context.OnPlay += this.InitAndPlay;
        }

        /// <summary>
        /// The order matters: Clear removes the previous run, data is created before sub-battles
        /// read Context.SubBattles, units must exist before they are placed and scheduled, and
        /// schedules must exist before Play.
        /// </summary>
        public void InitAndPlay() {
            if (!Application.isPlaying){
                return;
            }
                
            this.Clear();

            this.Context.CreateBattleData(this.ViewParameters.MaxUnitsPerSide, this.ViewParameters.MaxUnitPerEnemy, this.ViewParameters.MaxHalfRounds,
                this.ViewParameters.TotalFatalityEnemiesMinCount, this.ViewParameters.SimpleFatalityChance, this.ViewParameters.SimpleFatalityFactor);
            // Clear unsubscribes this handler first, so replays keep a single FadeIn subscription.
            this.Context.OnBackToMainSceneEvent += this.FadeIn;

            this.InitHeroes();
            this.InitSubBattles();
            this.PlaceUnits();
            this.MakeSchedules();
            this.Play();

            this.FadeOut();
        }

        /// <summary>
        /// Finds the player's hero from the user's character type, then the opponent's from the
        /// right note: a user note gives that user's hero, and a location gives its occupant's
        /// hero. A raid location gives only its type id.
        /// </summary>
        private void InitHeroes() {
            if (!this.HeroesController) {
                return;
            }

            CharacterInfo userHero;
            // The user object is disposed right after the lookup; userHero stays null when no
            // character matches.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                userHero = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == user.Character.CharacterTypeId);
            }

            CharacterInfo isHero = null;
            RaidLocationTypeId? isRaidLocationTypeId = null;

            var note = this.Context.RightNote;
            if (note.UserNote != null) {
                isHero = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == note.UserNote.CharacterTypeId);
            } else if (note.LocationNote != null) {
                // A location shows the hero of the user occupying it; a free one shows none.
                var occupant = note.LocationNote.OccupantUserId.HasValue ? AppModel.UserNotes[note.LocationNote.OccupantUserId.Value] : null;
                isHero = occupant == null ? null : StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == occupant.CharacterTypeId);
            } else if (note.RaidLocation != null) {
                isRaidLocationTypeId = note.RaidLocation.TypeId;
            }

            // The first argument is true when the battle is not a victory.
            this.HeroesController.Init(!this.Context.IsVictory, userHero, isHero, isRaidLocationTypeId);
        }

        /// <summary>
        /// Destroys every unit object (Union skips duplicates) and the sub-battle root, then
        /// empties the lists, drops the FadeIn subscription, resets the finish counter and restores
        /// the pre-result UI.
        /// </summary>
        public void Clear() {
            foreach (var go in this._attackerArmy.Union(this._defenderArmy)) {
                DestroyObject (go);
            }

            DestroyObject(this._battlesGameObject);

            this._attackerArmy.Clear();
            this._defenderArmy.Clear();
            this._subBattles.Clear();
            this.Context.OnBackToMainSceneEvent -= this.FadeIn;

            this._finishCounter = 0;
            this.HideFinishUi();
        }

        /// <summary>
        /// Each sub-battle object gets a SubBattleController whose fatality, finish and refresh
        /// events feed this controller. Its units are loaded into it, left side first, then right.
        /// </summary>
        public void InitSubBattles() {
            this._battlesGameObject = new GameObject(BattlesGameObjectName);
            this._battlesGameObject.transform.parent = this.transform;
            this._battlesGameObject.transform.localEulerAngles = Vector3.zero;

            this._subBattles = new List<SubBattleController>();

            for (var i = 0; i < this.Context.SubBattles.Count; i++) {
                var subBattleGO = new GameObject(string.Format(SubBattleGameObjectName, i));
                subBattleGO.transform.parent = this._battlesGameObject.transform;
                subBattleGO.transform.localEulerAngles = Vector3.zero;
                var subBattle = subBattleGO.AddComponent<SubBattleController>();
                subBattle.YouIsAttacker = this.Context.YouIsAttacker;
                subBattle.OnFatality += this.OnFatality;
                subBattle.OnFinish += this.OnFinish;
                subBattle.OnRefreshUi += this.OnUiDataChange;
                this._subBattles.Add(subBattle);

                this.InstantiateUnits(subBattle, this.Context.SubBattles[i]);
                this.InstantiateUnits(subBattle, this.Context.SubBattles[i], true);
            }
        }

        /// <summary>
        /// Spreads each army evenly across the field width, left army on the top z line and right
        /// army on the bottom one. Each unit sits in the middle of its slot. For a width of 10 and
        /// 4 units the step is 2.5, giving x offsets 1.25, 3.75, 6.25 and 8.75 from the left edge.
        /// </summary>
        public void PlaceUnits() {
            var delta = this.PositionPoints.RightBottomCorner.transform.localPosition - this.PositionPoints.LeftTopCorner.transform.localPosition;
            var top = this.PositionPoints.LeftTopCorner.transform.localPosition.z;
            var bottom = this.PositionPoints.RightBottomCorner.transform.localPosition.z;
            var left = this.PositionPoints.LeftTopCorner.transform.localPosition.x;
            var lStep = delta.x / this.LeftArmy.Count;
            var rStep = delta.x / this.RightArmy.Count;

            for (var unitIndex = 0; unitIndex < this.LeftArmy.Count; unitIndex++) {
                this.LeftArmy[unitIndex].transform.localPosition = new Vector3(left + (unitIndex + 0.5f) * lStep, 0f, top);
            }

            for (var unitIndex = 0; unitIndex < this.RightArmy.Count; unitIndex++) {
                this.RightArmy[unitIndex].transform.localPosition = new Vector3(left + (unitIndex + 0.5f) * rStep, 0f, bottom);
            }

            foreach (var subBattle in this._subBattles) {
                // Move targets are computed per sub-battle between the two attack-point z lines,
                // after the units have their positions.
                this.SetMoveTargetsPoints(subBattle, this.PositionPoints.LeftAttackPoint.transform.localPosition.z, this.PositionPoints.RightAttackPoint.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Schedules are lists of AnimationState values played in order. The first fatality unit
        /// gets Fatality. In a total fatality every other unit runs, then dies if it loses its
        /// whole health or else attacks. Otherwise all units run and then follow the half-round
        /// schedule.
        /// </summary>
        public void MakeSchedules() {
            foreach (var subBattle in this._subBattles) {
                // Only the first unit with a fatality config, searching attackers before
                // defenders, gets the Fatality step.
                var fatailityUnit = subBattle.AttackerUnits
                    .Union(subBattle.DefenderUnits)
                    .FirstOrDefault(unit => unit.Config.Fatality);

                if (fatailityUnit != null) {
                    fatailityUnit.Schedule.Add((int) SubBattleController.AnimationState.Fatality);
                }

                if (this.Context.TotalFatality) {
                    var simpleUnits = subBattle.AttackerUnits
                        .Union(subBattle.DefenderUnits)
                        .Where(unit => !unit.Config.Fatality);
                    foreach (var unit in simpleUnits) {
                        unit.Schedule.Add((int) SubBattleController.AnimationState.Run);
                        unit.Schedule.Add(unit.Config.Loses == unit.Config.Health
                            ? (int) SubBattleController.AnimationState.Death
                            : (int) SubBattleController.AnimationState.Attack);
                    }
                } else {
                    foreach (var unit in subBattle.AttackerUnits) {
                        unit.Schedule.Add((int) SubBattleController.AnimationState.Run);
                    }
                    foreach (var unit in subBattle.DefenderUnits) {
                        unit.Schedule.Add((int) SubBattleController.AnimationState.Run);
                    }

                    this.SetMainSchedule(subBattle);
                    this.SetMainSchedule(subBattle, true);
                }

                // Done after all schedules are built, so the sub-battle sees complete schedules
                // when it wires up its units.
                subBattle.SubscribeAllControllers();
                subBattle.SetEnemiesList();
            }
        }

        public void Play() {
            foreach (var subBattle in this._subBattles) {
                subBattle.InitAndPlay();
            }
        }

        /// <summary>
        /// All units share one target x: the first right unit's parent x when the left side has
        /// more than one unit, otherwise the first left unit's. The left side therefore needs at
        /// least one unit, and the right side needs one when the left has several. Left units aim
        /// at the right attack line and right units at the left one.
        /// </summary>
        private void SetMoveTargetsPoints(SubBattleController battle, float left, float right) {
            var delta = right - left;
            var target = battle.LeftUnits.Count > 1 ? battle.RightUnits[0] : battle.LeftUnits[0];
            var localPosition = target.Unit.transform.parent.localPosition.x;
            for (var i = 0; i < battle.LeftUnits.Count; i++) {
                this.SetTargetPoint(battle.LeftUnits, i, delta, new Vector3(localPosition, 0, right), false);
            }
            for (var i = 0; i < battle.RightUnits.Count; i++) {
                this.SetTargetPoint(battle.RightUnits, i, delta, new Vector3(localPosition, 0, left), true);
            }
        }

        /// <summary>
        /// Places a unit on an arc around targetPoint with radius attackPointsRange plus its
        /// FrontRange. UnitPlacingAngle is split into equal slices, one per unit. With 180 degrees
        /// and 3 units each slice is 60, giving angles 120, 180 and 240. At 180 the sine is 0 and
        /// the cosine is -1, so the middle unit keeps x and ends at z minus r on the left side or z
        /// plus r on the right.
        /// </summary>
        private void SetTargetPoint(List<SubBattleController.ScheduledUnit> units, int index, float attackPointsRange, Vector3 targetPoint, bool isRight) {
            var unit = units[index];
            var angle = attackPointsRange + unit.Unit.FrontRange;
            var unitAngle = this.ViewParameters.UnitPlacingAngle / units.Count;
            var placingAngle = 90 + (unitAngle / 2.0f) + (unitAngle * index) + 180 - this.ViewParameters.UnitPlacingAngle;
            var alpha = (Mathf.PI / 180) * placingAngle;
            var dx = angle * Mathf.Sin(alpha);
            var dz = angle * Mathf.Cos(alpha);
            targetPoint.x -= dx;
            targetPoint.z += dz * (isRight ? -1 : 1);
            // The point is in this controller's local space, so it is converted to world space for
            // MoveTarget.
            unit.Unit.MoveTarget = this.transform.TransformPoint(targetPoint);
        }

        /// <summary>
        /// The right side uses defender configs when the player attacks and attacker configs
        /// otherwise, mirroring LeftArmy and RightArmy. The prefab path comes from the base unit id
        /// put into UnitsPrefabsDirectoryPath.
        /// </summary>
        private void InstantiateUnits(SubBattleController subBattle, BattleContext.SubBattleConfig subBattleConfig, bool isRight = false) {
            for (var unitIndex = 0; unitIndex < (isRight == this.Context.YouIsAttacker ? subBattleConfig.DefenderConfigs.Count : subBattleConfig.AttackerConfigs.Count); unitIndex++) {
                var unitConfig = (isRight == this.Context.YouIsAttacker ? subBattleConfig.DefenderConfigs : subBattleConfig.AttackerConfigs)[unitIndex];
                var unitPrefabObject = Resources.Load(string.Format(this.UnitsPrefabsDirectoryPath, BattleView.GetBaseUnitId(unitConfig.Id))) as GameObject;
                GameObject unitGo;
                if (unitPrefabObject) {
                    unitGo = NGUITools.AddChild(this.gameObject, unitPrefabObject);
                    (isRight ? this.RightArmy : this.LeftArmy).Add(unitGo);
                } else {
                    Log.Error("Unit prefab is null: " + unitConfig.Id);
                    // A missing prefab stops this side of the sub-battle: later configs in the
                    // list are not instantiated.
                    return;
                }

                unitGo.name = unitConfig.Id.ToString();
                var unit = unitGo.GetComponentInChildren<BattleUnitAnimationController>();
                // An object without an animation controller stays in its army and under this
                // object, but joins no sub-battle list and gets no schedule.
                if (!unit) {
                    continue;
                }

                unit.Config = unitConfig;

                unit.ResetUi(isRight);
                var sUnit = new SubBattleController.ScheduledUnit {
                    Unit = unit,
                    Config = unitConfig
                };

                // Every unit starts at full health with no dead, and OnUiDataChange sums these
                // counts.
                sUnit.Unit.InitCount = unitConfig.Health;
                sUnit.Unit.CurrentCount = unitConfig.Health;
                sUnit.Unit.DeadCount = 0;
                (isRight ? subBattle.RightUnits : subBattle.LeftUnits).Add(sUnit);
                // Reparented under its sub-battle only after setup, so its earlier placement as a
                // child of this object is replaced.
                unitGo.transform.parent = subBattle.transform;
            }
        }

        /// <summary>
        /// Appends one step per half-round up to the unit's own HalfRounds, after the Run step
        /// added by MakeSchedules. For example, take an attacker with 3 half-rounds whose losses
        /// equal its health, facing enemies that last 2. Half-round 0 gives TakeHit, 1 gives Attack
        /// and 2 gives Death.
        /// </summary>
        private void SetMainSchedule(SubBattleController subBattle, bool isDefender = false) {
            var thisUnits = isDefender ? subBattle.DefenderUnits : subBattle.AttackerUnits;
            var enemyUnits = isDefender ? subBattle.AttackerUnits : subBattle.DefenderUnits;
            for (var selfIndex = 0; selfIndex < thisUnits.Count; selfIndex++) {
                var schedule = thisUnits[selfIndex].Schedule;
                var config = thisUnits[selfIndex].Config;
                for (var halfRoundIndex = 0; halfRoundIndex < config.HalfRounds; halfRoundIndex++) {
                    // Defenders act on even half-rounds and attackers on odd ones, and take a hit
                    // on the others. On an acting half-round a unit attacks once (an attack hits
                    // every enemy) if an enemy is still there.
                    if (halfRoundIndex % 2 == (isDefender ? 1 : 0)) {
                        // A unit that loses its whole health dies on the hit of its final
                        // half-round.
                        schedule.Add(halfRoundIndex == config.HalfRounds - 1 && config.Loses == config.Health
                            ? (int) SubBattleController.AnimationState.Death
                            : (int) SubBattleController.AnimationState.TakeHit);
                    } else if (enemyUnits.Any(unit => unit.Config.HalfRounds > halfRoundIndex)) {
                        // No step is added when every enemy has already run out of half-rounds, so
                        // the schedule can be shorter than HalfRounds.
                        schedule.Add((int) SubBattleController.AnimationState.Attack);
                    }
                }
            }
        }

        /// <summary>
        /// The ending plays only when the count reaches the number of sub-battles, so each
        /// sub-battle must report its finish exactly once per run.
        /// </summary>
        private void OnFinish() {
            this._finishCounter++;
            if (this._finishCounter != this._subBattles.Count) {
                return;
            }

            if (this.HeroesController) {
                this.HeroesController.PlayEnding();
            }

            this.ShowFinishUi();
        }

        /// <summary>
        /// A fatality in any sub-battle damages the losing side in all of them: right units on
        /// victory and left units on defeat. Units whose round losses are all zero then have their
        /// schedules cleared.
        /// </summary>
        private void OnFatality() {
            foreach (var subBattle in this._subBattles) {
                var units = this.Context.IsVictory ? subBattle.RightUnits : subBattle.LeftUnits;
                foreach (var unit in units) {
                    unit.ExecuteFatalityDamage();

                    if (!unit.Config.RoundsLoses.Any(l => l > 0)) {
                        unit.Schedule.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the result widgets and the repeat button, and shows the hospital button only when
        /// the battle had losses. Each unit then displays its losses before OnBattleFinished is
        /// raised.
        /// </summary>
        private void ShowFinishUi() {
            if (this.UiConfig.ResultBig) {
                this.UiConfig.ResultBig.gameObject.SetActive(true);
            }
            if (this.UiConfig.Dummy) {
                this.UiConfig.Dummy.gameObject.SetActive(false);
            }
            if (this.UiConfig.RepeatButton) {
                this.UiConfig.RepeatButton.gameObject.SetActive(true);
            }

            if (this.UiConfig.HospitalButton && !this.Context.IsLoseless) {
                this.UiConfig.HospitalButton.gameObject.SetActive(true);
            }

            foreach (var controller in this._subBattles.SelectMany(controller => controller.AttackerUnits.Union(controller.DefenderUnits)).Select(unit => unit.Unit)) {
                controller.Ui.ShowLoses();
            }

            if (this.OnBattleFinished != null) {
                this.OnBattleFinished();
            }
        }

        /// <summary>
        /// Only the result and placeholder widgets are reset here; the repeat and hospital buttons
        /// keep their state.
        /// </summary>
        private void HideFinishUi() {
            if (this.UiConfig.ResultBig) {
                this.UiConfig.ResultBig.gameObject.SetActive(false);
            }
            if (this.UiConfig.Dummy) {
                this.UiConfig.Dummy.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The shade is forced fully opaque and then tweened to transparent over FadeOutDuration.
        /// Loading is hidden even when there is no shade.
        /// </summary>
        private void FadeOut() {
            if (this.UiConfig.Loading) {
                this.UiConfig.Loading.gameObject.SetActive(false);
            }
            if (!this.UiConfig.Shade) {
                return;
            }
            this.UiConfig.Shade.color =
                new Color(this.UiConfig.Shade.color.r, this.UiConfig.Shade.color.g, this.UiConfig.Shade.color.b, 1);
            TweenAlpha.Begin(this.UiConfig.Shade.gameObject, this.UiConfig.FadeOutDuration, 0);
        }

        /// <summary>
        /// The main-scene switch is chained to the end of the fade to opaque, so it only happens
        /// through the shade's tween.
        /// </summary>
        private void FadeIn() {
            if (!this.UiConfig.Shade) {
                return;
            }
            if (this.UiConfig.Loading) {
                this.UiConfig.Loading.gameObject.SetActive(true);
            }
            var tweenAlpha = TweenAlpha.Begin(this.UiConfig.Shade.gameObject, this.UiConfig.FadeOutDuration, 1);
            tweenAlpha.SetOnFinished(this.Context.ToMainScene);
        }

        #region Context Values
        /// <summary>
        /// Sums the current and initial counts of all unit controllers in every sub-battle and
        /// writes them to the context's left and right totals. For example, if the player attacks
        /// against defenders whose initial counts sum to 0, both right values show "??".
        /// </summary>
        public void OnUiDataChange() {
            var attackerCntrls = this._attackerArmy.Select(o => o.GetComponentInChildren<BattleUnitAnimationController>()).Where(c => c != null);
            var defenderCntrls = this._defenderArmy.Select(o => o.GetComponentInChildren<BattleUnitAnimationController>()).Where(c => c != null);
            // Materialized once so the four sums below do not repeat the component lookups.
            var listAttackerCntrls = attackerCntrls as IList<BattleUnitAnimationController> ?? attackerCntrls.ToList();
            var listDefenderCntrls = defenderCntrls as IList<BattleUnitAnimationController> ?? defenderCntrls.ToList();
            // An army with no controllers leaves the context totals unchanged.
            if (listAttackerCntrls.Count == 0 || listDefenderCntrls.Count == 0) {
                Log.Error("Army is null");
                return;
            }

            var attackerCurrentSum = listAttackerCntrls.Sum(controller => controller.CurrentCount);
            var attackerInitSum = listAttackerCntrls.Sum(controller => controller.InitCount);
            var defenderCurrentSum = listDefenderCntrls.Sum(controller => controller.CurrentCount);
            var defenderInitSum = listDefenderCntrls.Sum(controller => controller.InitCount);
            var rightCurrentSum = this.Context.YouIsAttacker ? defenderCurrentSum : attackerCurrentSum;
            var rightInitSum = this.Context.YouIsAttacker ? defenderInitSum : attackerInitSum;
            this.Context.LeftAliveTroops.Set(this.Context.YouIsAttacker ? attackerCurrentSum : defenderCurrentSum);
            this.Context.LeftTotalTroops.Set(this.Context.YouIsAttacker ? attackerInitSum : defenderInitSum);
            this.Context.RightAliveTroops.Set(rightInitSum > 0 ? rightCurrentSum.ToString() : "??");
            this.Context.RightTotalTroops.Set(rightInitSum > 0 ? rightInitSum.ToString() : "??");
        }
        #endregion

        #region Nested
        /// <summary>
        /// The two corners bound the placement rectangle, using x for width and z for rows, and the
        /// attack points supply the z lines units move toward.
        /// </summary>
        [Serializable]
        public class BattlegroundPoints {
            public GameObject LeftTopCorner;
            public GameObject RightBottomCorner;
            public GameObject LeftAttackPoint;
            public GameObject RightAttackPoint;
        }

        /// <summary>
        /// Every widget is optional and checked before use; FadeOutDuration is used for both the
        /// fade out and the fade in.
        /// </summary>
        [Serializable]
        public class UiBattleConfig {
            public UISprite Shade;
            public UIWidget ResultBig;
            public UIWidget Dummy;
            public UIWidget RepeatButton;
            public UIWidget HospitalButton;
            public UIWidget Loading;
            public float FadeOutDuration = 1f;
            public float BattleStartingDelay = 0.5f;
        }

        /// <summary>
        /// The first six values are passed to CreateBattleData; UnitPlacingAngle is the arc in
        /// degrees used by SetTargetPoint.
        /// </summary>
        [Serializable]
        public class BattleViewParameters {
            public int MaxUnitsPerSide = 5;
            public int MaxUnitPerEnemy = 3;
            public int MaxHalfRounds = 6;
            public int TotalFatalityEnemiesMinCount = 3;
            public int SimpleFatalityChance = 10;
            public float SimpleFatalityFactor = 0.5f;
            public float UnitPlacingAngle = 180f;
        }
        #endregion
    }
}
