/*
 * Extension methods on FormType and FormManager that decide whether a form may open and which form
 * to show for a scene object or an object type. OpenBuilding and OpenObjectInfo only queue their
 * Sync counterparts through AppViewModel.CallOnNextFrame, so the form opens a frame later.
 * OpenBuildingSync reads the scene object's type id and level and the user's alliance flag inside
 * one user read scope. It then picks a dedicated form for ids in CustomFormsTypeIds or falls back
 * to BuildingInfoForm through OpenInfo. OpenObjectInfoSync chooses a building, technology or unit
 * info form from flags on the SceneObjectType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Bunker;
using Assets.ViewModel.Forms.Virality;
using Assets.ViewModel.Forms.TreasureBox;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitInfo;

using JetBrains.Annotations;

namespace Assets.ViewModel.Base
{
    public static class FormManagerExtensions
    {

        /// <summary>
        /// Form types listed here return their own check, and every other type opens
        /// unconditionally. The radar, bank and treasure box checks each read the user in a using
        /// scope that is disposed once the result is returned. The battle result check gets state
        /// cast with as, so a state of any other type reaches ValidateOpend as null.
        /// </summary>
        public static bool ValidateFormOpening(this FormType type, object state)
        {
            switch(type)
            {
                case FormType.RadarForm:
                {
                    using(var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.RadarValidateOpend(user);
                }
                case FormType.BankForm:
                {
                    using(var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.IsBankCanBeShown(user);
                }
                case FormType.TreasureBoxForm:
                {
                    using(var user = AppModel.ReadUserOrUseCurrent())
                        return TreasureBoxContext.IsTreasureExists(user);
                }
                case FormType.BattleResultForm:
                {
                    return BattleResultContext.ValidateOpend(state as BattleResultContext.State);
                }
            }
            return true;
        }

        /// <summary>
        /// Type ids that OpenBuildingSync sends to a dedicated form instead of building info. An id
        /// listed here without a matching case in its switch still falls through the default branch
        /// to OpenInfo.
        /// </summary>
        private static readonly HashSet<int> CustomFormsTypeIds = new HashSet<int>{
            850,
            150,
            127,
            110,
            152,
            101,
            138,
            144,
            149,
            151,
            1000
        };

        /// <summary>
        /// The forms instance is not used; the answer depends only on whether typeId is in
        /// CustomFormsTypeIds.
        /// </summary>
        public static bool HasCustomForm([NotNull]this FormManager forms, int typeId)
        {
            return CustomFormsTypeIds.Contains(typeId);
        }

        /// <summary>
        /// Passes both arguments to OpenBuildingSync on the next frame, so the caller returns
        /// before any form is opened.
        /// </summary>
        public static void OpenBuilding([NotNull]this FormManager forms, UserRef<SceneObject> sceneObjectRef)
        {
            AppViewModel.CallOnNextFrame(OpenBuildingSync, forms, sceneObjectRef);
        }

        public static void OpenObjectInfo(this FormManager forms, SceneObjectType type)
        {
            AppViewModel.CallOnNextFrame(OpenObjectInfoSync, forms, type);
        }

        /// <summary>
        /// Copies the needed fields out of the scene object inside the read scope, so the user
        /// context is released before any form opens. Ids 850, 127, 150, 110, 152 and 101 get their
        /// form at any level. Ids 149, 151, 138, 144 and 1000 need a level above zero, so id 138 at
        /// level 0 shows BuildingInfoForm instead of RadarForm.
        /// </summary>
        public static void OpenBuildingSync([NotNull]this FormManager forms, UserRef<SceneObject> sceneObjectRef)
        {
            int typeId;
            int level;
            bool userHasAlliance;

            using(var user = AppModel.ReadUser())
            {
                var so = sceneObjectRef.Get(user);
                typeId = so.TypeId;
                level = so.Level;
                userHasAlliance = user.Alliance.HasAlliance;
            }

            if(!forms.HasCustomForm(typeId))
            {
                OpenInfo(forms, sceneObjectRef);
                return;
            }

            switch(typeId)
            {
                case 850:
                    forms.OpenSync(FormType.ViralityForm, new ViralityContext.State());
                    return;
                case 127:
                    forms.OpenSync(FormType.ScientificCenterForm, new ScientificCenterContext.State{ScrollTop = true, TabToOpen = ScientificCenterContext.Tab.TechTree});
                    return;
                case 150:
                    forms.OpenSync(FormType.BunkerForm, new BunkerContext.State(sceneObjectRef){TabToOpen = BunkerContext.Tab.TroopsInfo});
                    return;
                case 110:
                    forms.OpenSync(FormType.CommandCenter, new Assets.ViewModel.Forms.CommandCenter.CommandCenterContext.State());
                    return;
                case 152:
                    forms.OpenSync(FormType.HospitalForm);
                    return;
                case 101:
                    // The tab depends on the alliance flag captured in the read scope: alliance
                    // info for a member, the alliance list otherwise.
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State{TabToOpen = userHasAlliance ? EmbassyContext.Tab.AllianceInfo : EmbassyContext.Tab.Alliances});
                    return;
                default:
                    // The remaining custom ids open their dedicated form only when level is above
                    // zero; at zero or below they show building info.
                    if (level > 0)
                    {
                        switch (typeId)
                        {
                            case 149:
                                forms.OpenSync(FormType.BioreactorForm);
                                return;
                            case 151:
                                forms.OpenSync(FormType.GemsForm, new GemsFormContext.State{TabToOpen = GemsFormContext.Tab.Activation});
                                return;
                            case 138:
                                forms.OpenSync(FormType.RadarForm, new Assets.ViewModel.Forms.Radar.RadarContext.State());
                                return;
                            case 144:
                                forms.OpenSync(FormType.ObeliskForm);
                                return;
                            case 1000:
                                forms.OpenSync(FormType.DragonInfoForm);
                                return;
                            default:
                                OpenInfo(forms, sceneObjectRef);
                                break;
                        }
                    }
                    else
                    {
                        OpenInfo(forms, sceneObjectRef);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared fallback that binds the building info form to this specific scene object
        /// reference, not only to its type.
        /// </summary>
        private static void OpenInfo([NotNull]FormManager forms, UserRef<SceneObject> soRef)
        {
            forms.OpenSync(FormType.BuildingInfoForm, new BuildingInfoContext.State(soRef));
        }

        /// <summary>
        /// Works from a type alone, so the building info state gets null as its second argument. A
        /// type that is none of building, technology or troop opens nothing. The checks run in
        /// order, so a type flagged as both building and technology opens building info.
        /// </summary>
        public static void OpenObjectInfoSync([NotNull]this FormManager forms, SceneObjectType type)
        {
            if(type.IsBuilding)
            {
                forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(type, null));
            }    
            else if (type.IsTechnology)
            {
                forms.Open(FormType.TechInfoForm, new TechInfoContext.State(type));
            }
            else if(type.IsTroop)
            {
                // Troop ids 53 through 58 get TroopsOwnerType.Foreigh and every other troop gets
                // Own; for example, id 55 yields Foreigh and id 52 yields Own.
                var source = type.Id == 53
                             || type.Id == 54
                             || type.Id == 55
                             || type.Id == 56
                             || type.Id == 57
                             || type.Id == 58
                    ? TroopsOwnerType.Foreigh
                    : TroopsOwnerType.Own;
                
                forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(type, UnitInfoContext.UnitSource.NonBuyingSource, null, source));
            }
        }
    }
}
