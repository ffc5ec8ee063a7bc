/*
 * A wizard step client that runs a small table of UI actions for the active step: open or close
 * forms and popups. It can also invoke a bound command and move the wizard on. With a Collider,
 * the actions wait for a click. Without one, they run as soon as the step starts. The Actions list
 * runs parallel to RunOnSteps. The entry at the matching step's index holds an opcode followed by
 * an enum value.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common;
using CommandBinding = Assets.Views.Common.Binding.Commands.NguiCommandBinding;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardPopupActionElement : WizardStepClient
	{
		[Serializable]
		public class ActionDescription
		{
			public List< int > Actions;
		}
		
		public CommandBinding ExternalCallback;
		public List< ActionDescription > Actions;
		public Collider Collider;
		
		
		#region Overrides of WizardStepClient
		/// <summary>
		/// The collider is turned off after the click, so a second click in the same step does
		/// nothing.
		/// </summary>
		protected void OnClick()
		{
			DoAction();

			if( Collider != null )
				Collider.enabled = false;
		}
		/// <summary>
		/// The callback is never called here. The wizard moves on only through
		/// HandleExternalCallback, when an ExternalCallback is set.
		/// </summary>
		protected override void RunImplementation( Action callback )
		{
			if( Collider != null )
				Collider.enabled = true;
			else
				DoAction();
		}
		#endregion

		
		private void DoAction()
		{
			HandleExternalCallback();

			// Each guard ends quietly. Example: RunOnSteps [5, 8] with active step 8 gives index
			// 1, which selects Actions[1].Actions.
			if( Actions.Count <= 0 )
				return;

			if( ActiveStepIndex < 0 )
				return;

			if( !isActiveAndEnabled )
				return;
			
			List< int > actions = Actions[ ActiveStepIndex ].Actions;
			if( actions == null || actions.Count == 0 )
				return;

			Do( actions );
		}

		protected virtual void HandleExternalCallback()
		{
			if( ExternalCallback == null )
				return;

			ExternalCallback.InvokeCommand();
			// The wizard is asked to advance only after the bound command has run.
			SingletonBehavior< WizardManager >.Instance.MakeExplicitCall( SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId );
		}


		/// <summary>
		/// values[0] is the opcode and values[1] is the enum value. For example, [2, N] opens popup
		/// type N and [4] closes all popups. Unknown opcodes do nothing.
		/// </summary>
		private static void Do( List< int > values )
		{
			int index = values[ 0 ];
			switch( index )
			{
				case 0: // Open form
				{
					FormType formType;
					if( !TryGetFormType( values, 1, out formType ) )
						break;

					AppViewModel.Forms.Open( formType, null );
					break;
				}
				case 1: // close Form
				{
					AppViewModel.Forms.Close();
					break;
				}
				case 2: // Open popup
				{
					PopupType popupType;
					if( !TryGetPopupType( values, 1, out popupType ) )
						break;

					AppViewModel.Popups.Open( popupType, null );
					break;
				}
				case 3: // close popup
				{
					PopupType popupType;
					if( !TryGetPopupType( values, 1, out popupType ) )
						break;

					AppViewModel.Popups.Close( popupType );
					break;
				}
				case 4: // close all popups
				{
					AppViewModel.Popups.CloseAllPopups();
					break;
				}
			}
		}
		/// <summary>
		/// Returns false when the list has no entry at index or the value casts to None, and the
		/// calling case then skips its action.
		/// </summary>
		private static bool TryGetFormType( List< int > list, int index, out FormType formType )
		{
			formType = FormType.None;
			if( index >= list.Count )
				return false;

			formType = ( FormType )list[ index ];
			if( formType == FormType.None )
				return false;
				
			return true;
		}
		private static bool TryGetPopupType( List< int > list, int index, out PopupType formType )
		{
			formType = PopupType.None;
			if( index >= list.Count )
				return false;

			formType = ( PopupType )list[ index ];
			if( formType == PopupType.None )
				return false;
				
			return true;
		}
	}
}
