/*
 * Binds a button to a public method, found by name through reflection on a given object, and calls
 * that method when the button is clicked. Set accepts only methods with no parameters or one
 * string parameter. In the second case it shows an input field whose text becomes the argument.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Utility;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Controls
{
	public class DevelopmentButtonContext : SimpleContext, ISettableContext<DevelopmentButtonContext.State>
	{
		public readonly StringProperty ButtonName = new StringProperty();
		public readonly StringProperty Input = new StringProperty();
		public readonly BoolProperty ShowInput = new BoolProperty();

		private object _obj;
		private MethodInfo _info;

		public void OnButtonClick()
		{
			// Passing null invokes a parameterless method, while the one-element array fills the
			// single string parameter checked in Set; Set must run before this.
			_info.Invoke(_obj, ShowInput ? new object[] { Input.Value } : null);
		}

		public void Set(State value)
		{
			ButtonName.Set(value.Name);
			_obj = value.Obj;
			_info = value.Obj.GetType().GetMethod(value.Name);

			ParameterInfo[] parameters = _info.GetParameters();
			if (parameters.Length > 1 || (parameters.Length == 1 && parameters[0].ParameterType != typeof(string)))
				throw new InvalidOperationException("Invalid method parameters");

			ShowInput.Set(parameters.Length == 1);
		}

		public struct State
		{
			public string Name;
			public object Obj;
		}
	}
}
