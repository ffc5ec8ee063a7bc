using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls
{
	/// <summary>
	/// An on/off switch: Set puts it in a state, Switch is the command the button sends.
	/// </summary>
	public class SwitchButtonContext : SimpleContext
	{
		public readonly BoolProperty IsOn = new BoolProperty();

		public void Set(bool isOn)
		{
			IsOn.Set(isOn);
		}

		public void Switch()
		{
			IsOn.Set(!IsOn.Value);
		}
	}
}
