/*
 * Base for global map views. Awake takes the global map context from the app view model and sets
 * it before base.Awake runs. Enable, disable and destroy are sealed and routed to the Bind and
 * Unbind hooks.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common;
using System;
using UnityEngine;
using Assets.Views.Common;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel;
using Random = System.Random;

namespace Assets.Views.Base.Controls.MainScene.Map
{
	public class GlobalMapBaseView : BaseView
	{
		public GlobalMapContext Context { get; private set; }
		
		public sealed override bool HoldsContext
		{
			get { return false; }
		}

		protected sealed override void Awake()
		{
			base.Context = Context = AppViewModel.MainScene.Context.GlobalMap;
			base.Awake();
			OnAwake();
		}

		protected sealed override void OnEnabled()
		{
			Bind();
		}

		protected sealed override void OnDisabled()
		{
			Unbind();
		}

		protected sealed override void OnDestroy()
		{
			// Unbind also runs on destroy after an earlier disable, so overrides must allow being
			// called twice.
			Unbind();
			OnDestroyed();
		}

		protected virtual void Bind()
		{ }

		protected virtual void Unbind()
		{ }

		protected virtual void OnAwake()
		{ }

		protected virtual void OnDestroyed()
		{ }
	}
}
