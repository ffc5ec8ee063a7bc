/*
 * Shows a popup warning that listed resources would be lost, with optional Ok and Cancel buttons.
 * Set copies the text, button flags and resources from the current State into bindable properties.
 * Each click reports its choice through the State's SetChoice callback before closing the popup.
 */
namespace Assets.ViewModel.Base.Popups {
  using System;

  using Assets.Model.Common.Localization;
  using Assets.Model.Base.Gameplay.Common;
  using Assets.Model.Gameplay.Common;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using Assets.ViewModel.Common.Contextes.Core;
  using Assets.ViewModel.Base.Controls;
  using Assets.ViewModel.Controls;

  public class CapacityAlertPopupContext : PopupContext<CapacityAlertPopupContext.State> {
    public readonly BoolProperty ShowCancel = new BoolProperty();
    public readonly BoolProperty ShowOk = new BoolProperty();
    public readonly ResourcesContext RequiredResources = new ResourcesContext();
    public readonly StringProperty Text = new StringProperty();

    public CapacityAlertPopupContext() {}

    protected override void Set() {
      this.Text.Set(Localizer.Instance.Localize("forms-buildingInfo-ResourceStorageIfFull"));
      this.ShowCancel.Set(this.CurrentState.ShowCancel);
      this.ShowOk.Set(this.CurrentState.ShowOk);
      // The resources panel gets an empty string and null for its other two arguments.
      this.RequiredResources.Set(this.CurrentState.ResourcesWillLost, String.Empty, null);
    }

    /// <summary>
    /// Reports true; with no callback the popup just closes.
    /// </summary>
    public void OnOkClick() {
      if (this.CurrentState.SetChoice != null) {
        this.CurrentState.SetChoice(true);
      }
      this.ClosePopup();
    }

    /// <summary>
    /// Reports false, mirroring OnOkClick.
    /// </summary>
    public void OnCancelClick() {
      if (this.CurrentState.SetChoice != null) {
        this.CurrentState.SetChoice(false);
      }
      this.ClosePopup();
    }

    public class State {
      /// <summary>
      /// Called at most once per click, before ClosePopup; may be null.
      /// </summary>
      public Action<bool> SetChoice;
      public bool ShowCancel;
      public bool ShowOk;
      public Resources ResourcesWillLost;
    }
  }
}
