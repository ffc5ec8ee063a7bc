/*
 * Feeds the header bar with the user's resources. Refresh copies the raw amounts into Resources,
 * sets three fill ratios of amount over storage limit, and sets the biochip count. RefreshFake
 * supplies fixed sample amounts instead. Subscribe hands the user to
 * Subscriber.EnableOnNormalized, IsExtended is a toggle reset to collapsed on each enable, and
 * OnBank opens the bank form.
 */
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls
{
  public class HeaderResourcesContext : RefreshableContext
  {
    public readonly ResourcesContext Resources = new ResourcesContext();

    public readonly DoubleProperty SteelFilled = new DoubleProperty();
    public readonly DoubleProperty GoldFilled = new DoubleProperty();
    public readonly DoubleProperty MeatFilled = new DoubleProperty();

    public readonly BoolProperty IsExtended = new BoolProperty();
    public readonly IntProperty BiochipsCount = new IntProperty();

    protected override void OnEnabled()
    {
      IsExtended.Set(false);
    }

    protected override void Subscribe(Model.Gameplay.UserReadContext user)
    {
      Subscriber.EnableOnNormalized(user);
    }

    protected override void RefreshFake()
    {
      Resources.Set(new Resources(titanite: 15123, uranium: 322341, money: 1234, biochips: 12), string.Empty);
    }

    protected override void Refresh(Model.Gameplay.UserReadContext user)
    {
      var resources = user.Resources.Raw;
      var limits = user.Resources.ResourcesLimit;

      Resources.Set(resources, string.Empty, user: user);

      // Each ratio pairs a property with one resource: SteelFilled with titanite, GoldFilled with
      // uranium and MeatFilled with money. For example, 500 titanite against a limit of 1000 gives
      // 0.5.
      SteelFilled.Set(resources.Titanite / limits.Titanite);
      GoldFilled.Set(resources.Uranium / limits.Uranium);
      MeatFilled.Set(resources.Money / limits.Money);

      BiochipsCount.Set((int) resources.Biochips);
    }

    public void OnExtend()
    {
      IsExtended.Set(!IsExtended);
    }

    public void OnBank()
    {
      // Opening is skipped when the bank form is already the current form, so pressing the button
      // again does not reopen it.
      if (AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentForm.Type == FormType.BankForm)
        return;
      AppViewModel.Forms.Open(FormType.BankForm);
    }
  }
}
