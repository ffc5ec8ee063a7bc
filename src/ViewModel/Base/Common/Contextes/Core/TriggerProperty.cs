using System;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// A property without a value: each Set tells its listeners and bindings once, so a view can
	/// start a one-shot animation.
	/// </summary>
	public class TriggerProperty : Property
	{
		public void Set()
		{
			OnValueChanged();
		}

		public override object GetRawValue()
		{
			return null;
		}

		public override Type GetNestedType()
		{
			return typeof(void);
		}
	}
}
