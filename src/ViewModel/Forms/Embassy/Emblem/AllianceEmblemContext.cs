/*
 * Shows an alliance emblem: logo, background, mask, colour, and an emblem type derived from the
 * alliance name. Tapping the emblem opens alliance details. The Set overloads fill the properties
 * by copying another context, from AllianceEmblemData, or by parsing an emblem string. Only the
 * data-based overloads keep the data, which OnOpenAllianceInfo needs for the alliance id. Tapping
 * opens the embassy form on its alliance-info tab for the user's own alliance, and the alliance
 * description form for any other. Clear drops the data, so a later tap does nothing.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.AllianceDescription;
using UnityEngine;
using System.Linq;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Embassy.Emblem
{
    public class AllianceEmblemContext: SimpleContext
    {
        public readonly StringProperty LogoImageName = new StringProperty();

        public readonly StringProperty BackgroundImageName = new StringProperty();
        
        public readonly StringProperty BackgroundImageMaskName = new StringProperty();

        public readonly IntProperty AllianceEmblemTypeId = new IntProperty();

        public readonly Property<Color> Color = new Property<Color>();

        /// <summary>
        /// Source of the alliance id for OnOpenAllianceInfo; only the data-based Set overloads
        /// assign it.
        /// </summary>
        private AllianceEmblemData _emblemData;

        public event Action AllianceInfoOpening;

        public AllianceEmblemContext()
        {
        }

        /// <summary>
        /// Copies another context's names through the emblem-type mapping for this alliance name.
        /// It leaves _emblemData untouched, so the tap target stays whatever was set before.
        /// </summary>
        public void Set(AllianceEmblemContext context, string allianceName)
        {
            var emblemType = AllianceEmblemHelper.GetAllianceEmblemType(allianceName);
            LogoImageName.Set(AllianceEmblemHelper.GetAllianceImageName(context.LogoImageName.Value, emblemType, true));
            BackgroundImageName.Set(AllianceEmblemHelper.GetAllianceImageName(context.BackgroundImageName.Value, emblemType, false));
            BackgroundImageMaskName.Set(context.BackgroundImageMaskName.Value);
            Color.Set(context.Color.Value);
            AllianceEmblemTypeId.Set((int)AllianceEmblemHelper.GetAllianceEmblemType(allianceName));                
        }
        public AllianceEmblemContext Set(AllianceEmblemData data, string allianceName)
        {
            _emblemData = data;
            var emblemType = AllianceEmblemHelper.GetAllianceEmblemType(allianceName);
            LogoImageName.Set(AllianceEmblemHelper.GetAllianceImageName(data.LogoImageName, emblemType, true));
            BackgroundImageName.Set(AllianceEmblemHelper.GetAllianceImageName(data.BackgroundImageName, emblemType, false));
            BackgroundImageMaskName.Set(data.BackgroundImageMaskName);
            Color.Set(data.Color);
            AllianceEmblemTypeId.Set((int)emblemType);

            return this;
        }

        public AllianceEmblemContext Set(string logo, long allianceId, string allianceName)
        {
            // Parses the emblem string into a new data object tied to allianceId, then delegates
            // to the data overload.
            return Set(new AllianceEmblemData().Set(logo, allianceId), allianceName);
        }

        public void OnOpenAllianceInfo()
        {
            // No data, or an alliance id of 0, means there is no alliance to open.
            if (_emblemData == null || _emblemData.AllianceId == 0) return;

            // The alliance counts as the user's own only when the user is in an alliance and the
            // ids match.
            bool userInAlliance = false;
            using (var context = AppModel.ReadUser())
            {
                if (context.Alliance.UserInAlliance)
                {
                    userInAlliance = _emblemData.AllianceId == context.Alliance.Id;
                }
            }

            // Subscribers are notified before either form opens.
            if (AllianceInfoOpening != null) AllianceInfoOpening();

            if (userInAlliance)
            {
                UserRef<SceneObject> userRoyalChamber;

                using (var context = AppModel.ReadUser())
                {
                    // The embassy form is given a reference to the user's first building of this
                    // type; FirstOrDefault yields null when there is none.
                    var royalChamber = context.Sector.GetBuildingsByType(BuildingTypeId.BuildingIdConsulate).FirstOrDefault();
                    userRoyalChamber = new UserRef<SceneObject>(context, royalChamber);    
                }

                AppViewModel.Forms.Open(FormType.EmbassyForm,
                                    new EmbassyContext.State(userRoyalChamber) {  TabToOpen = EmbassyContext.Tab.AllianceInfo});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm,
                                        new AllianceDescriptionContex.State()
                                            {
                                                AllianceId = _emblemData.AllianceId
                                            });
            }

        }

        /// <summary>
        /// Empties the image names, resets Color to default and forgets the data, so
        /// OnOpenAllianceInfo then returns early. AllianceEmblemTypeId keeps its value.
        /// </summary>
        public void Clear()
        {
            LogoImageName.Set(string.Empty);
            BackgroundImageName.Set(string.Empty);
            BackgroundImageMaskName.Set(string.Empty);
            Color.Set(new Color());
            _emblemData = null;
        }
    }
}
