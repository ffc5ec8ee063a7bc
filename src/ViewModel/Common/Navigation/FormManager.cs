/*
 * Keeps a chain of forms on the Forms layer; the last entry is the visible one. Public calls defer
 * to the Sync methods on the next frame. A page form stacks on the chain and saves the covered
 * form's root context state for back navigation, while a non-page form replaces the chain.
 * Instances are made once per type from Resources prefabs and cached in _forms, with prefabs
 * cached in _prefabs. While a scene unloads, opens are parked in _formsQueue and replayed after
 * the load. OnFormStateChanged and FormsChainOpened report each transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base;
using Assets.ViewModel;

namespace Assets.ViewModel.Common.Navigation
{
	using UnityEngine;

	public class FormManager
	{
		/// <summary>
		/// FormState is a struct, so entries taken from the list or dictionary are copies; changing
		/// one means writing a new value back.
		/// </summary>
		private struct FormState
		{
			public IForm Form;
			public object State;
			public GameObject Instance;
		}

		private const string PrefabPath = "Prefabs/Forms/";
		/// <summary>
		/// While this is true, a full close destroys every cached form and memory warnings destroy
		/// none.
		/// </summary>
		public static bool DisableCache = true;
		public event Action<IFormState> OnFormStateChanged;
		private readonly List<FormState> _openedForms = new List<FormState>();
		private readonly Dictionary<FormType, FormState> _forms = new Dictionary<FormType, FormState>();
		private readonly Dictionary<FormType, GameObject> _prefabs = new Dictionary<FormType, GameObject>();
		/// <summary>
		/// Keyed by type, so a form queued twice keeps only its last state. Replay follows the
		/// dictionary's enumeration order, which Dictionary does not guarantee.
		/// </summary>
		private readonly Dictionary<FormType, object> _formsQueue = new Dictionary<FormType, object>();
		private readonly BoolProperty FormsChainOpenedProperty = new BoolProperty();
		private bool _formsAddingDisabled;

		public FormManager()
		{
			AppViewModel.OnSceneLoaded += OnSceneLoaded;
			AppViewModel.OnSceneUnloading += OnSceneUnloading;
			AppViewModel.OnMemoryWarning += OnMemoryWarning;
		}

		/// <summary>
		/// Form transitions: Animating is true while a form animates open or closed. Forms here
		/// open and close at once, so it stays false.
		/// </summary>
		public class AnimationState
		{
			public readonly BoolProperty Animating = new BoolProperty();
		}

		public readonly AnimationState Controller = new AnimationState();

		public ReadProperty<bool> FormsChainOpened
		{
			get { return FormsChainOpenedProperty; }
		}

		public int FormsCount { get { return _openedForms.Count; } }

		/// <summary>
		/// Ordered from the first form opened to the current one.
		/// </summary>
		public IEnumerable<IFormState> CurrentChain { get { return _openedForms.Select(f => (IFormState)f.Form); } }

		public IFormState CurrentForm
		{
			get { return _openedForms.Count == 0 ? null : _openedForms[_openedForms.Count - 1].Form; }
		}

		public IFormState PreviousForm
		{
			get { return _openedForms.Count <= 1 ? null : _openedForms[_openedForms.Count - 2].Form; }
		}

		/// <summary>
		/// The deferred calls run their Sync counterparts through AppViewModel.CallOnNextFrame. The
		/// Sync methods act at once.
		/// </summary>
		public void Open(FormType type, object state = null)
		{
			AppViewModel.CallOnNextFrame(OpenSync, type, state, "Forms.Open");
		}

		public void RemovePrevious()
		{
			AppViewModel.CallOnNextFrame(RemovePreviousSync, "Forms.RemovePrevious");
		}

		public void OpenPrevious()
		{
			AppViewModel.CallOnNextFrame(OpenPreviousSync, "Forms.OpenPrevious");
		}

		public void Close()
		{
			AppViewModel.CallOnNextFrame(CloseSync, "Forms.Close");
		}

		public void OpenSync(FormType type, object state = null)
		{
			if (_formsAddingDisabled)
			{
				// Nothing is created or validated now; OnSceneLoaded replays the entry.
				_formsQueue[type] = state;
				return;
			}

			// A type that refuses this state is dropped without any callback.
			if (!type.ValidateFormOpening(state))
			{
				return;
			}

			var form = FetchForm(type);
			// The state goes on the local copy that enters the chain, not on the cached _forms
			// entry.
			form.State = state;

			if (_openedForms.Count == 0)
			{
				// The first form hides every layer below Forms. Only a full CloseChain shows them
				// again.
				AppViewModel.Layers.HideLower(LayerId.Forms);

				_openedForms.Add(form);
				form.Form.Open(FormOpenMethod.Clean, state);
				
				if (OnFormStateChanged != null)
					OnFormStateChanged(form.Form);

				FormsChainOpenedProperty.Set(true);
				return;
			}
			
			// For a non-page form, CloseChain(false) closes the top form and empties the chain but
			// leaves lower layers hidden. The new form then becomes the only entry.
			if (!form.Form.IsPage) 
				CloseChain(false);
			else
			{
				var lastIndex = _openedForms.Count - 1;
				var lastForm = _openedForms[lastIndex];
				// The list holds struct copies, so the updated entry must be stored back. The
				// saved root state is what OpenPreviousSync reopens it with.
				_openedForms[lastIndex] = new FormState
				{
					Form = lastForm.Form,
					State = lastForm.Form.GetRootContextState(),
					Instance = lastForm.Instance
				};
				
				lastForm.Form.Close(FormOpenMethod.NextPage);
				
				if (OnFormStateChanged != null)
					OnFormStateChanged(lastForm.Form);
			}

			_openedForms.Add(form);
			// Example: with chain [A], opening page B closes A with NextPage, giving [A, B], and
			// opens B with NextPage.
			form.Form.Open(form.Form.IsPage ? FormOpenMethod.NextPage : FormOpenMethod.Clean, state);
			
			if (OnFormStateChanged != null)
				OnFormStateChanged(form.Form);

			FormsChainOpenedProperty.Set(true);
		}

		public void RemovePreviousSync()
		{
			if (_openedForms.Count == 0) return;
			// With a single form there is nothing beneath it, so going back closes the whole
			// chain.
			if (_openedForms.Count <= 1)
			{
				CloseSync();
				return;
			}

			var index = _openedForms.Count - 2;
			// Example: [A, B, C] becomes [A, C]. The removed form was already closed when the page
			// above it opened, so Close is not called again.
			_openedForms.RemoveAt(index);
		}

		public void OpenPreviousSync()
		{
			if (_openedForms.Count == 0) return;
			if (_openedForms.Count <= 1)
			{
				CloseSync();
				return;
			}

			var index = _openedForms.Count - 1;
			var form = _openedForms[index];
			// Example: with [A, B], B closes with PrevPage and A reopens with the state saved when
			// B covered it.
			form.Form.Close(FormOpenMethod.PrevPage);
			
			if (OnFormStateChanged != null)
				OnFormStateChanged(form.Form);
			
			_openedForms.RemoveAt(index);

			index = _openedForms.Count - 1;
			form = _openedForms[index];
			form.Form.Open(FormOpenMethod.PrevPage, form.State);

			if (OnFormStateChanged != null)
				OnFormStateChanged(form.Form);
		}

		public void CloseSync()
		{
			CloseChain(true, DisableCache);
		}

		private void CloseChain(bool fullClose, bool cleanCache=false)
		{
			if (_openedForms.Count == 0) return;

			if (fullClose)
				AppViewModel.Layers.ShowLower(LayerId.Forms);

			var index = _openedForms.Count - 1;
			var form = _openedForms[index];
			// Only the top form is closed here, since forms under it were closed as pages opened
			// over them.
			if (form.Form != null)
			{
				form.Form.Close(FormOpenMethod.Clean);
				if (OnFormStateChanged != null)
					OnFormStateChanged(form.Form);
			}
			ResetFormsChain();

			if (!cleanCache) return;

			// Every cached instance is destroyed, and the cache is cleared so the next Open builds
			// a new one from the cached prefab.
			foreach (var kvp in _forms)
			{
				DestroyForm(kvp.Value);
			}
			
			_forms.Clear();
		}

		private void OpenFromQueue()
		{
			foreach (var formStateKvp in _formsQueue)
			{
				// Open defers to the next frame, so nothing changes _formsQueue while this loop
				// enumerates it.
				Open(formStateKvp.Key, formStateKvp.Value);
			}

			_formsQueue.Clear();
		}

		private FormState FetchForm(FormType type)
		{
			FormState form;
			if (_forms.TryGetValue(type, out form)) return form;

			form = Create(type);
			_forms[type] = form;
			return form;
		}

		private FormState Create(FormType type)
		{
			var prefab = LoadPrefab(type);
			var instance = AppViewModel.Layers.AddObject(LayerId.Forms, prefab);
			if (instance == null)
			{
				throw new InvalidOperationException("Cannot instantiate Form " + type);
			}

			// GetComponent with an interface type finds whichever component implements IForm. A
			// prefab without one fails here.
			var formComponent = instance.GetComponent(typeof(IForm));
			if (formComponent == null)
			{
				throw new InvalidOperationException("Cannot find IForm component for " + type);
			}

			return new FormState
			{
				Form = (IForm)(object)formComponent,
				Instance = instance
			};
		}

		private GameObject LoadPrefab(FormType type)
		{
			GameObject prefab;
			if (_prefabs.TryGetValue(type, out prefab)) return prefab;

			var path = BuildPrefabPath(type);
			prefab = Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				throw new InvalidOperationException(string.Format("Cannot load {0} prefab: {1}", type, path));
			}

			_prefabs[type] = prefab;
			return prefab;
		}

		private static string BuildPrefabPath(FormType type)
		{
			// Underscores in the enum name become folders, e.g. A_B loads "Prefabs/Forms/A/B".
			// Other names stand for some values (aliases), and ToString may give any of them: the
			// prefab is named after the first one declared.
			var name = System.Linq.Enumerable.First(typeof(FormType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static),
				f => (FormType)f.GetValue(null) == type).Name;
			return PrefabPath + name.Replace("_", "/");
		}

		private void DestroyForm(FormState form)
		{
			var instance = form.Instance;
			// Unity's bool conversion is false both for null and for an object already destroyed,
			// so Destroy is skipped for either.
			if (!instance) return;

			UnityEngine.Object
				.Destroy(instance);
		}

		private void ResetFormsChain()
		{
			_openedForms.Clear();
			FormsChainOpenedProperty.Set(false);
		}

		private void OnSceneLoaded()
		{
			_formsAddingDisabled = false;
			// Cached entries are dropped without destroying them, so each form is created again on
			// the new scene's Forms layer.
			_forms.Clear();
			OpenFromQueue();
		}
		
		private void OnSceneUnloading()
		{
			_formsAddingDisabled = true;
			// Only the chain is reset; no form is closed and no OnFormStateChanged is raised.
			ClearForms(destroy: false, resetOpenedForms: true);
		}

		private void OnMemoryWarning()
		{
			ClearForms(destroy: true, resetOpenedForms: false);
		}

		private void ClearForms(bool destroy, bool resetOpenedForms=true)
		{
			if (resetOpenedForms)
				ResetFormsChain();
			// With DisableCache set, or when nothing is to be destroyed, the cache stays as it is.
			if (DisableCache || !destroy) return;

			// Only forms that are closed, not in the chain and still instantiated are destroyed
			// and dropped from the cache, so the next open makes them again.
			foreach (var formStateKvp in _forms.Where(kvp => !kvp.Value.Form.IsOpened 
				&& _openedForms.All(state => state.Form.Type != kvp.Key) 
				&& kvp.Value.Instance != null).ToList())
			{
				DestroyForm(formStateKvp.Value);
				_forms.Remove(formStateKvp.Key);
			}
		}
	}
}
