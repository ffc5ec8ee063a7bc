/*
 * What a slider selects; the values are implicit, 0 and 1.
 */
namespace Assets.ViewModel.Base.Controls {
  public enum SliderSelectableType {
    Varia,
    ConstructionBlock
  }
}
