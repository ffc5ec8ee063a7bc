/*
 * Drives the building info form. A State picks the scene object to show and the mode to show it
 * in. Subscribe hands that state to the embedded BuildingInfoTabContext and registers the object's
 * change events. Refresh rebuilds the title and then raises OnRefresh. The State must hold a
 * non-null ObjectRef before Subscribe runs, or initialization throws.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingInfoContext : FormContext<BuildingInfoContext.State>
    {
        public enum BuildingInfoMode
        {
            Shortened,
            Full,
            // Shown from a flash cut: no construction info.
            ForFlashcut
        }

        /// <summary>
        /// Input for the form. Constructors that take a SceneObjectType get the object from
        /// user.Buying.GetBuyingObject inside a read context. The constructor that takes a ref
        /// shows an existing object in Full mode.
        /// </summary>
        public class State
        {
            public UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> ObjectRef;
            public int? SlotId;
            public UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> CurrentSotRef;
            public BuildingInfoMode Mode;

            public State() { }

            public State(UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> sceneObjectRef)
            {
                ObjectRef = sceneObjectRef;
                Mode = BuildingInfoMode.Full;
            }

            /// <summary>
            /// The buying object's construction level is overwritten with requiredLevel before the
            /// reference to it is stored.
            /// </summary>
            public State(SceneObjectType type, BuildingInfoMode mode, int requiredLevel)
            {
                SlotId = null;
                Mode = mode;
                using (UserReadContext user = AppModel.ReadUser())
                {
                    var so = user.Buying.GetBuyingObject(type);
                    so.ConstructionInfo.Level = requiredLevel;
                    ObjectRef.Set(user, so);
                }
            }

            public State(SceneObjectType type, int? slotId)
            {
                SlotId = slotId;
                Mode = BuildingInfoMode.Full;
                using (UserReadContext user = AppModel.ReadUser())
                    ObjectRef.Set(user, user.Buying.GetBuyingObject(type));
            }

            /// <summary>
            /// Same as the slot constructor, but it also keeps a reference to the object currently
            /// in the slot, which is passed on to the tab context.
            /// </summary>
            public State(SceneObjectType type, int? slotId, UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> currentSotRef)
            {
                SlotId = slotId;
                Mode = BuildingInfoMode.Full;
                using (UserReadContext user = AppModel.ReadUser())
                    ObjectRef.Set(user, user.Buying.GetBuyingObject(type));
                CurrentSotRef = currentSotRef;
            }
        }

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();

        /// <summary>
        /// Invoked at the end of each Refresh, after the title has been updated.
        /// </summary>
        public Action OnRefresh;

        public BuildingInfoContext()
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Validation runs first, so a missing object fails here and not later in the tab
            // context.
            if (CurrentState == null || CurrentState.ObjectRef.IsNull)
            {
                throw new InvalidOperationException("Cannot initialize BuildingInfoViewModel, wrong state.");
            }

            // The tab context is configured before any events are enabled. Its mode is the numeric
            // value of this form's mode.
            BuildingInfo.Set(CurrentState.ObjectRef, TitleText, CurrentState.SlotId, CurrentState.CurrentSotRef, (BuildingInfoTabContext.Mode)CurrentState.Mode);

            var sceneObject = CurrentState.ObjectRef.Get(user);

            // Registers the object's level, purchase and type change events with the subscriber.
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnLevelChanged);
            Subscriber.Enable(sceneObject.Buyable.OnChanged);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The title is rebuilt from the object's current type on every refresh, so a type
            // change shows the new name.
            TitleText.Set(Model.Common.Misc.BuildingFormatHelper.GetFormatedBuildingString(CurrentState.ObjectRef.Get(user).Type));
            if (OnRefresh != null)
                OnRefresh();
        }
    }
}
