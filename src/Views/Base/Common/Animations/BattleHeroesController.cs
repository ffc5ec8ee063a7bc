/*
 * Spawns up to two hero models under the left and right anchor points of a battle scene and plays
 * their win or fail poses. Init clears the previously spawned heroes and stores which side won. It
 * picks the left prefab from UserHeroes by the character's gender and race. It picks the right one
 * the same way or, when there is no right character, from RaidsHeroes by raid location type
 * through an index into Prefabs. PlayBegining and PlayEnding then set states only on heroes that
 * exist, so a side with no match stays empty and is skipped.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Raids.Data;
using System.Linq;
using UnityEngine;
using CharacterInfo = Assets.Model.Base.Gameplay.Static.Data.CharacterInfo;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleHeroesController : MonoBehaviour
    {
        /// <summary>
        /// Parents for the spawned hero instances. The left point only ever takes a user character;
        /// the right point takes a user character or a raid hero.
        /// </summary>
        public GameObject LeftHeroPoint;
        public GameObject RightHeroPoint;

        public string PrefabsPath;
        /// <summary>
        /// Raid hero prefabs, looked up by RaidsHeroParameters.PrefabIndex rather than referenced
        /// directly.
        /// </summary>
        public List<GameObject> Prefabs;


        [System.Serializable]
        public class UserHeroParameters
        {
            public Race UserRace;
            public Gender UserGender;
            public GameObject Prefab;
        }

        public List<UserHeroParameters> UserHeroes;

        [System.Serializable]
        public class RaidsHeroParameters
        {
            public RaidLocationTypeId RaidLocationTypeId;
            /// <summary>
            /// Position in Prefabs; an index equal to or above Prefabs.Count leaves the right side
            /// empty.
            /// </summary>
            public int PrefabIndex;
        }

        public List<RaidsHeroParameters> RaidsHeroes;

        private BattleHeroAnimationController _leftHero;
        private BattleHeroAnimationController _rightHero;

        /// <summary>
        /// Set by Init and read only by PlayEnding to choose which side plays Fail.
        /// </summary>
        private bool _rightWinner;

        public void Init(bool rightWinner, CharacterInfo leftUserCharacter, CharacterInfo rightUserCharacter, RaidLocationTypeId? raidLocationTypeId)
        {
            // Removing the old heroes first keeps repeated Init calls from stacking models under
            // the same anchor point.
            Clear();
            _rightWinner = rightWinner;


            if (leftUserCharacter != null)
            {
                var leftParameters =
                    UserHeroes.FirstOrDefault(parameters => parameters.UserGender == leftUserCharacter.CharacterGender && parameters.UserRace == leftUserCharacter.CharacterRace);

                if (leftParameters != null && leftParameters.Prefab != null)
                {
                    var udc = NGUITools.AddChild(LeftHeroPoint, leftParameters.Prefab);
                    // Unity's bool conversion on the instance, which is false for null or
                    // destroyed objects.
                    if (udc)
                    {
                        // Stays null when the prefab has no BattleHeroAnimationController, and the
                        // play methods then treat the side as having no hero.
                        _leftHero = udc.GetComponent<BattleHeroAnimationController>();
                    }
                }
            }


            if (rightUserCharacter != null)
            {
                var rightParameters =
                    UserHeroes.FirstOrDefault(parameters => parameters.UserGender == rightUserCharacter.CharacterGender && parameters.UserRace == rightUserCharacter.CharacterRace);

                if (rightParameters != null && rightParameters.Prefab != null)
                {
                    var udc = NGUITools.AddChild(RightHeroPoint, rightParameters.Prefab);
                    if (udc)
                    {
                        _rightHero = udc.GetComponent<BattleHeroAnimationController>();
                    }
                }
            }
            else if (raidLocationTypeId != null )  
            {
                // The raid fallback runs only when no right user character is given. For example,
                // a matching entry with PrefabIndex 2 spawns Prefabs[2] when Prefabs has three
                // items, and nothing when it has two.
                var rightParameters = RaidsHeroes.FirstOrDefault(parameters => parameters.RaidLocationTypeId == raidLocationTypeId.Value);
                if (rightParameters != null && rightParameters.PrefabIndex < Prefabs.Count)
                {
                    var prefab = Prefabs[rightParameters.PrefabIndex];
                    if (prefab != null)
                    {
                        var udc = NGUITools.AddChild(RightHeroPoint, Prefabs[rightParameters.PrefabIndex]);
                        if (udc)
                        {
                            _rightHero = udc.GetComponent<BattleHeroAnimationController>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DestroyImmediate removes the objects at once rather than at frame end. The fields keep
        /// their references, but a destroyed object tests false in every later if check, so the
        /// play methods skip it until Init assigns a new hero.
        /// </summary>
        private void Clear()
        {
            if (_leftHero)
            {
                DestroyImmediate(_leftHero.gameObject);
            }

            if (_rightHero)
            {
                DestroyImmediate(_rightHero.gameObject);
            }
        }

        /// <summary>
        /// Both heroes start in Win regardless of the outcome; PlayEnding switches the loser to
        /// Fail.
        /// </summary>
        public void PlayBegining()
        {
            if (_leftHero)
            {
                _leftHero.SetState(BattleHeroAnimationController.AnimationState.Win);
            }

            if (_rightHero)
            {
                _rightHero.SetState(BattleHeroAnimationController.AnimationState.Win);
            }
        }

        /// <summary>
        /// Exactly one side plays Fail: the left loses when _rightWinner is true, otherwise the
        /// right.
        /// </summary>
        public void PlayEnding()
        {
            if (_leftHero)
            {
                _leftHero.SetState(_rightWinner ? BattleHeroAnimationController.AnimationState.Fail : BattleHeroAnimationController.AnimationState.Win);
            }

            if (_rightHero)
            {
                _rightHero.SetState(_rightWinner ? BattleHeroAnimationController.AnimationState.Win : BattleHeroAnimationController.AnimationState.Fail);
            }
        }
    }
}
