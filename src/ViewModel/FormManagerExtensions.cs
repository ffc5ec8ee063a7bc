/*
 * Decides whether a form may open and routes a scene object or object type to the form that shows
 * it. ValidateFormOpening applies per-form checks. OpenBuilding and OpenObjectInfo defer to the
 * next frame through AppViewModel.CallOnNextFrame, which then calls the matching Sync method.
 * OpenBuildingSync reads the object's type id and level under a user read, then chooses a form and
 * initial state by type id. OpenObjectInfoSync chooses a form by the type's category.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.Bank;

namespace Assets.ViewModel {
	public static class FormManagerExtensions {
        /// <summary>
        /// RadarForm is validated against a user read, and the reader is disposed after the result
        /// is computed. BankForm asks BankContext. Every other form type is allowed.
        /// </summary>
        public static bool ValidateFormOpening(FormType type, object state)
        {
            switch (type)
            {
                case FormType.RadarForm:
                    using (var reader = AppModel.ReadUser())
                    {
                        return Forms.Radar.RadarContext.ValidateOpend(state, reader);
                    }
                case FormType.BankForm:
                    return BankContext.IsCanBeShown();

                default:
                    return true;
            }
        }


		/// <summary>
		/// Defers opening to the next frame. The work itself happens in OpenBuildingSync.
		/// </summary>
		public static void OpenBuilding(this Common.Navigation.FormManager forms, UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> sceneObjectRef)
		{
			AppViewModel.CallOnNextFrame<Common.Navigation.FormManager, UserRef<Model.Gameplay.Common.SceneObjects.SceneObject>>(OpenBuildingSync, forms, sceneObjectRef);
		}

        public static void OpenObjectInfo(this Common.Navigation.FormManager forms, Model.Gameplay.Common.SceneObjectTypes.SceneObjectType type)
		{
			AppViewModel.CallOnNextFrame<Common.Navigation.FormManager, 
                Model.Gameplay.Common.SceneObjectTypes.SceneObjectType>(OpenObjectInfoSync, forms, type);
		}
		
		/// <summary>
		/// The type id and level are copied out so the read context is closed before any form
		/// opens. Three of the type ids open their own form only at level above 0 and fall back to
		/// BuildingInfoForm at level 0 or below. For example, id 138 at level 0 opens
		/// BuildingInfoForm, and at level 1 opens RadarForm with EnableTabChangeLogic set. Unlisted
		/// ids also get BuildingInfoForm.
		/// </summary>
		public static void OpenBuildingSync(this Common.Navigation.FormManager forms, UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> sceneObjectRef)
		{
			int typeId;
			int level;
			using (var user = AppModel.ReadUser())
			{
                var sceneObject = sceneObjectRef.Get(user);
				typeId = sceneObject.TypeId;
				level = sceneObject.Level;
			}

			switch (typeId)
			{
                case 850:
					forms.OpenSync(FormType.ViralityForm, new Forms.Virality.ViralityContext.State
					{
						TabToOpen = Forms.Virality.Tab.ViralityInfo,
						ObjectRef = sceneObjectRef,
						ForceOpened = true
					});
					break;
                case 150:
					forms.OpenSync(FormType.BunkerForm, new Forms.Bunker.BunkerContext.State(sceneObjectRef)
					{
						TabToOpen = Forms.Bunker.BunkerContext.Tab.TroopsInfo
					});
					break;

				case 127:
					forms.OpenSync(FormType.ScientificCenterForm, new Forms.ScientificCenter.ScientificCenterContext.State
					{
						ObjectRef = sceneObjectRef,
						ScrollTop = true,
						TabToOpen = Forms.ScientificCenter.ScientificCenterContext.Tab.TechTree
					});
					break;

				case 110:
					forms.OpenSync(FormType.CommandCenter, new Forms.CommandCenter.CommandCenterContext.State(sceneObjectRef));
					break;

				case 138:
					if (level > 0)
						forms.OpenSync(FormType.RadarForm, new Forms.Radar.RadarContext.State(sceneObjectRef) {EnableTabChangeLogic = true});
					else 
						forms.OpenSync(FormType.BuildingInfoForm, new Forms.BuildingInfo.BuildingInfoContext.State(sceneObjectRef));
					break;

				case 101:
					forms.OpenSync(FormType.EmbassyForm, new Forms.Embassy.EmbassyContext.State(sceneObjectRef));
					break;

				// The Hospital form, and the Obelisk and Bioreactor forms below, open with a null
				// state and receive no scene object reference.
				case 152:
					forms.OpenSync(FormType.HospitalForm, null);
					break;

				case 144:
					if (level > 0)
					{
						forms.OpenSync(FormType.ObeliskForm, null);
					}
					else
					{
						forms.OpenSync(FormType.BuildingInfoForm, new Forms.BuildingInfo.BuildingInfoContext.State(sceneObjectRef));
					}
					break;

				case 149:
					if (level > 0)
					{
						forms.OpenSync(FormType.BioreactorForm, null);
					}
					else
					{
						forms.OpenSync(FormType.BuildingInfoForm, new Forms.BuildingInfo.BuildingInfoContext.State(sceneObjectRef));
					}
					break;
				default:
					forms.OpenSync(FormType.BuildingInfoForm, new Forms.BuildingInfo.BuildingInfoContext.State(sceneObjectRef));
					break;
			}
		}
		
		
		/// <summary>
		/// Buildings, technologies and troops are tested in that order. A type that is none of
		/// these opens no form.
		/// </summary>
		public static void OpenObjectInfoSync(this Common.Navigation.FormManager forms, Model.Gameplay.Common.SceneObjectTypes.SceneObjectType type)
		{
            if (type.IsBuilding)
                forms.Open(FormType.BuildingInfoForm, new Forms.BuildingInfo.BuildingInfoContext.State(type, null));
            else if (type.IsTechnology)
                forms.Open(FormType.TechInfoForm, new Forms.TechInfo.TechInfoContext.State(type));
            else if (type.IsTroop)
            {
                // Troop ids 53 through 58 get the Mutants owner, and any other troop id gets
                // Empire. For example, id 55 maps to Mutants and id 60 maps to Empire.
                var ownerType = type.Id == 53 ||
                                type.Id == 54 ||
                                type.Id == 55 ||
                                type.Id == 56 ||
                                type.Id == 57 ||
                                type.Id == 58 ?
                                Controls.TroopsOwnerType.Mutants : 
                                Controls.TroopsOwnerType.Empire;
                forms.Open(FormType.UnitInfoForm, new Forms.UnitInfo.UnitInfoContext.State(type,
                    Forms.UnitInfo.UnitInfoContext.UnitSource.NonBuyingSource, owner: ownerType));
            }
		}
		}
	}
