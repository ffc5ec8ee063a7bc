/*
 * Fills the description panel of the unit info form from a scene object type. A type without
 * building info is treated as a troop and gets its icon, kind and tech-button visibility. A type
 * with building info is shown as a robot, using the user's buying record for it. Both branches end
 * by setting the shared description, group and purpose texts. The tech type stored by Set is what
 * OnOpenTechnology later opens.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TechInfo;

namespace Assets.ViewModel.Forms.UnitInfo{
  public class UnitDescriptionContext : SimpleContext
  {
    /// <summary>
    /// Kept from the last Set call; when it is null, OnOpenTechnology opens nothing.
    /// </summary>
    private SceneObjectType _techType;

    public readonly IntProperty IconIndex = new IntProperty();
    public readonly StringProperty FullDescription = new StringProperty();
    public readonly StringProperty TroopType = new StringProperty();
    public readonly StringProperty UnitPurpose = new StringProperty();
    public readonly StringProperty AnimationPrefabPath = new StringProperty();
    public readonly StringProperty Avatar = new StringProperty();
    public readonly BoolProperty ShowOpenTechButton = new BoolProperty();
    public readonly IntProperty CurrentId = new IntProperty();
    public readonly IntProperty RobotId = new IntProperty();
    public readonly IntProperty RobotLevel = new IntProperty();
    public readonly Property<SceneObjectType> TroopObjectType = new Property<SceneObjectType>();
    public readonly BoolProperty IsRobot = new BoolProperty();

    public void Set(UserReadContext user, SceneObjectType type, int? techLevel, SceneObjectType techType)
    {
      _techType = techType;

      Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId groupType;
      Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId kindType;
      // No building info means a troop, so its group and kind come from TroopsInfo.
      if (type.BuildingInfo == null)
      {
        IsRobot.Set(false);

        groupType = type.TroopsInfo.GroupId;
        kindType = type.TroopsInfo.KindId;

        CurrentId.Set(type.Id);
        TroopObjectType.Set(type);
        // Attacking, Defensive and Recon map to icons 0, 1 and 2. Any other kind leaves IconIndex
        // at its previous value.
        switch (type.TroopsInfo.KindId)
        {
          case Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Attacking:
            IconIndex.Set(0);
            break;
          case Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Defensive:
            IconIndex.Set(1);
            break;
          case Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Recon:
            IconIndex.Set(2);
            break;
        }

        // The button shows only when a tech level is given, is not zero and is below 20. For
        // example, level 5 shows it, while level 20 or null hides it.
        ShowOpenTechButton.Set(techLevel.HasValue && techLevel != 0 && techLevel.HasValue && techLevel.Value<20);
      }
      else
      {
        IsRobot.Set(true);

        groupType = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Robots;
        kindType = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Defensive;

        // If the user has no buying object for this type, RobotId and RobotLevel keep the values
        // from an earlier call.
        var robot = user.Buying.GetBuyingObject(type);
        if (robot != null)
        {
          RobotId.Set(robot.TypeId);
          RobotLevel.Set(robot.Level);
        }
      }


      FullDescription.Set(type.DescriptionExteneded);
      TroopType.Set(Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsTypeInfoHelper.GetUnitGroup(groupType));
      UnitPurpose.Set(Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsTypeInfoHelper.GetUnitKind(kindType));
    }

    public void OnOpenTechnology()
    {
      if (_techType != null)
        AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_techType));
    }
  }
}
