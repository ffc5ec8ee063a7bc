#if WEB_IN_BUILD
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Controls.Wizard.Clients;
using UnityEngine;
using Xunit;
using WizardStep = Assets.Views.Base.Common.Misc.WizardStep;

namespace Assets.Tests
{
    /// <summary>
    /// Run in the player's frames, as the engine runs behaviours on its one main thread.
    /// </summary>
    [Collection("Start")]
    public class WizardTests
    {
        private readonly StartFixture _start;

        public WizardTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// Tutorial 3 as a scene would set it: started by a call while idle, step 1 moves on to
        /// step 2 on the call for 3001, step 2 finishes the tutorial on the call for 3002.
        /// </summary>
        private class TwoStepWizard : Wizard
        {
            public TwoStepWizard()
            {
                Id = 3;
                StartCondition = On(-1);
                Steps = new List<WizardStep>
                {
                    new WizardStep { Id = 1, NextCondition = On(3001), NextStepId = 2 },
                    new WizardStep { Id = 2, FinishCondition = On(3002) },
                };
            }

            private static WizardCondition.Root On(int call)
            {
                var root = new WizardCondition.Root();
                root.Any.Add(new WizardCondition { Type = WizardCondition.ConditionType.ExplicitCall, Value = call });
                return root;
            }
        }

        [Fact]
        public void StepAdvancesOnItsCallAndItsClientShowsOnlyOnThatStep()
        {
            _start.OnMainThread(() =>
            {
                var scene = new GameObject("wizards");
                scene.SetActive(false);
                var manager = scene.AddComponent<WizardManager>();
                var wizard = new GameObject("intro");
                wizard.transform.parent = scene.transform;
                wizard.AddComponent<TwoStepWizard>();
                scene.SetActive(true);

                var arrow = new GameObject("arrow");
                var clientObject = new GameObject("client");
                clientObject.SetActive(false);
                var client = clientObject.AddComponent<WizardActivityStepClient>();
                client.Target = arrow;
                client.RunOnSteps = new List<int> { 3002 };
                clientObject.SetActive(true);

                manager.MakeExplicitCall(-1);
                Assert.Equal(3001, manager.ActiveWizardStepId);
                Assert.False(arrow.activeSelf);

                manager.MakeExplicitCall(3002);
                Assert.Equal(3001, manager.ActiveWizardStepId);

                manager.MakeExplicitCall(3001);
                Assert.Equal(3002, manager.ActiveWizardStepId);
                Assert.True(arrow.activeSelf);

                manager.MakeExplicitCall(3002);
                Assert.False(manager.HasActiveWizard);
                Assert.False(arrow.activeSelf);

                Object.Destroy(scene);
                Object.Destroy(arrow);
                Object.Destroy(clientObject);
            });
        }
    }
}
#endif
