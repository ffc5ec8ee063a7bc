/*
 * One cell of the technology tree. Set binds it to a TreeElement and resolves the static type.
 * Refresh finds the user's technology, or falls back to a buying object, stores it in SoRef and
 * fills the cell from it. That covers level or drawing progress text, text colour, availability,
 * the in-progress timer and the black crystal flag. The cell listens for changes to its own
 * technology, and for normalized ticks only while research is in progress; it resubscribes
 * whenever the in-progress state flips. OnOpenCallback opens the technology info form.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
  public class TechTreeElementContext : ThreeElementContext, ISettableContext<TreeElement>
  {
    private SceneObjectType _type;

    public SceneObjectType Type
    {
      get { return _type; }
      // Null and unchanged values are ignored, so once a type is set it never returns to null.
      // TechId and Name update only on a real change.
      set
      {
        if (_type == value || value == null)
        {
          return;
        }

        _type = value;
        TechId.Set(_type.Id);
        Name.Set(_type.Name);
      }
    }

    public readonly IntProperty TechId = new IntProperty();
    public readonly BoolProperty IsBlackCrystalElement = new BoolProperty();
    public readonly BoolProperty IsWizardTarget = new BoolProperty();

    public readonly Property<Vector2> Coords = new Property<Vector2>();
    public readonly Property<Vector2> ShiftedCoords = new Property<Vector2>();

    /// <summary>
    /// Set in Refresh and read again by SetValues and RefreshOnNormalized.
    /// </summary>
    protected UserRef<SceneObject> SoRef;
    private int _drawingsCount;
    private int _drawingsCollected;
    private bool _showDrawingsCount;

    public TechTreeElementContext()
    {

    }

    protected override void Subscribe(UserReadContext user)
    {
      if (Type != null)
      {
        Subscriber.Enable(user.Technologies.OnChanged,
          skill => skill.TypeId == Type.Id);
      }

      // Timer ticks are needed only while research runs, so the normalized subscription depends on
      // IsInProgress.
      if (IsInProgress)
      {
        Subscriber.EnableOnNormalized(user);
      }
    }

    public void Set(TreeElement dataElement)
    {
      DataElement = dataElement;

      Type = StaticData.GetObjectType(DataElement.TypeId);
      IsWizardTarget.Set(QuestsUtils.QuestTechTypeId != null && DataElement.TypeId == QuestsUtils.QuestTechTypeId);
      // Marks the cell dirty so the next refresh recomputes it for the new element.
      MarkAsDirty();
    }

    protected override void Refresh(UserReadContext user)
    {
      if (DataElement == null)
      {
        return;
      }

      RefreshRoutes();

      // A TypeId of -1 marks a cell with no technology.
      IsDataExists.Set(Type != null && !(DataElement.TypeId == -1));

      if (IsDataExists)
      {
        // Falls back to the buying object when the user does not own this technology.
        SceneObject so = user.Technologies[DataElement.TypeId] ??
                         user.Buying.GetBuyingObject(StaticData.GetObjectType(DataElement.TypeId));

        if (so != null)
        {
          SoRef.Set(user, so);
          SetValues(user);
        }
      }
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      var so = SoRef.Get(user);
      if (so != null && so.ConstructionInfo.LeftTime != null)
      {
        // LeftTime is nullable and is cast only after the null check.
        SetTime((System.TimeSpan) so.ConstructionInfo.LeftTime);
      }
    }

    public virtual void SetValues(UserReadContext user)
    {
      SceneObject so = SoRef.Get(user);

      if (so == null)
      {
        return;
      }

      SetDrawingsParams(user, so);
      SetLevelParams(so);

      // While the drawing count is shown, the text is collected/total parts instead of level/max
      // level.
      Level.Set(!_showDrawingsCount
        ? Localizer.Instance.Localize(Texts.Forms.TechInfo.Level, so.Level, so.MaxLevel)
        : Localizer.Instance.Localize(Texts.Forms.TechInfo.DrawingsCount, _drawingsCollected,
          _drawingsCount));
    }

    protected void SetLevelParams(SceneObject so)
    {
      IsDeveloped.Set(so.Level > 0);

      SetTextColor(so.Level, so.MaxLevel);
      // The old value is kept because a change in progress state alters which subscriptions
      // Subscribe sets up, so a flip triggers MarkAsDirtyAndResubscribe.
      bool savedIsInProgress = IsInProgress;
      IsInProgress.Set(so.ConstructionInfo.IsInProgress);
      ShowTime.Set(IsInProgress);
      // && binds tighter than ||. The cell is available either when nothing is missing at level 0,
      // or whenever research is in progress.
      IsAvailable.Set(so.Buyable.MissingObjects == null && so.Level == 0 || IsInProgress);

      if (savedIsInProgress != IsInProgress)
      {
        MarkAsDirtyAndResubscribe();
      }
    }

    protected void SetDrawingsParams(UserReadContext user, SceneObject so)
    {
      var drawing = user.Drawings.GetDrawingForTechnology(so.TypeId);
      var drawingType = StaticData.GetDrawingForTechnology(so.TypeId);

      _drawingsCount = drawingType != null
        ? drawingType.DrawingInfo.PartsCount
        : 0;

      _drawingsCollected = drawingType != null && drawing != null
        ? drawing.DrawingInfo.PartsCollected
        : 0;

      // Shown only at level 0 for a technology whose drawing has parts. With 5 parts and no
      // drawing owned it shows 0/5, but an owned drawing with 0 parts collected hides it.
      _showDrawingsCount = so.Level == 0 && _drawingsCount > 0 && (drawing == null || drawing.DrawingInfo.PartsCollected > 0);

      bool containsDrawingBlackCrystals = drawingType != null && drawingType.DrawingInfo.PricePerPart.BlackCrystals > 0;

      // Black crystals in the next level's own price also mark the cell.
      SaleableLevelInfo saleableLevelInfo = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);

      bool containsSelfBlackCrystals = saleableLevelInfo != null && saleableLevelInfo.Price.BlackCrystals > 0;

      IsBlackCrystalElement.Set(containsDrawingBlackCrystals || containsSelfBlackCrystals);
    }

    public void OnOpenCallback()
    {
      // Opens the info form only for a real technology cell whose static type resolves.
      if (DataElement != null && DataElement.TypeId != -1 && StaticData.GetObjectType(DataElement.TypeId) != null)
      {
        AppViewModel.Forms.Open(FormType.TechInfo,
          new TechInfoContext.State(Type) {OpenPreviousAfterResearch = true});
      }
    }
  }
}
