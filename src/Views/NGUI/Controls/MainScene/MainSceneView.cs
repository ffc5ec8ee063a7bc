/*
 * Root view of the main scene. On Awake it obtains the scene context, registers it with
 * AppViewModel.MainScene and opens either the map or the sector, as DefaultView selects. On
 * destroy it resets AppViewModel.MainScene. Static getters expose the map navigation's rulers and
 * go-home button through the shared Modules holder.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Forms.MailForm;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Controls.MainScene.Map;
using UnityEngine;
using System.Collections.Generic;
using Assets.Views.Common;
using Assets.ViewModel;

namespace Assets.Views.NGUI.Controls.MainScene
{
    public class MainSceneView : BaseView
    {
        public enum DefaultViews
        {
            Sector,
            Map
        }

        public DefaultViews DefaultView;
        /// <summary>
        /// Static, so the holder is shared by every instance; the three getters below return null
        /// until MapNavigation is assigned.
        /// </summary>
        public readonly static MainSceneModulesManager Modules = new MainSceneModulesManager();

        public static GlobalMapRulerController RulersVertical
        {
            get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersVertical; }
        }

        public static GlobalMapRulerController RulersHorizontal
        {
            get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersHorizontal; }
        }

        public static GlobalMapGoHomeButton GoHomeButton
        {
            get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.GoHomeButton; }
        }

        public MainSceneContext Context { get; private set; }


        protected sealed override void Awake()
        {
            // The context is set on this class and on the base and registered before the default
            // view opens and before base.Awake runs.
            base.Context = Context = GetContext();
            AppViewModel.MainScene.SetMainSceneContext(Context);

            switch (DefaultView)
            {
                case DefaultViews.Map:
                    AppViewModel.MainScene.OpenMap();
                    break;
                case DefaultViews.Sector:
                    AppViewModel.MainScene.OpenSector();
                    break;
            }

            base.Awake();
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            AppViewModel.MainScene.Reset();
        }

        /// <summary>
        /// An iterator that yields the session chest popup only while a session chest reward is
        /// available, and nothing otherwise.
        /// </summary>
        public IEnumerable<PopupType> GetDoNotClosePopups()
        {
            if (Context.SessionChestAvailableReward)
            {
                yield return PopupType.SessionChestLoyaltyPopup;
            }
        }

        /// <summary>
        /// Overridable so a subclass can supply a different context; by default it comes from
        /// AppViewModel.MainScene.
        /// </summary>
        protected virtual MainSceneContext GetContext()
        {
            return AppViewModel.MainScene.Context;
        }
    }
}
