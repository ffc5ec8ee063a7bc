/*
 * Mirrors an ActivitySubscriber's enabled and disabled events onto the camera's enabled flag,
 * optionally inverted; the camera starts in StartActivityState and follows the donor only while
 * this component is enabled.
 */
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	[RequireComponent(typeof (Camera))]
	public class CameraActivityController : MonoBehaviour
	{
		public ActivitySubscriber ActivityDonor;
		public bool Invert;
		public bool StartActivityState;

		private Camera _camera;

		public void OnEnable()
		{
			if (!_camera)
				_camera = GetComponent<Camera>();

			if (ActivityDonor)
			{
				ActivityDonor.OnEnabled += OnDonorEnabled;
				ActivityDonor.OnDisabled += OnDonorDisabled;
			}
		}

		public void OnDisable()
		{
			if (ActivityDonor)
			{
				ActivityDonor.OnEnabled -= OnDonorEnabled;
				ActivityDonor.OnDisabled -= OnDonorDisabled;
			}
		}

		public void Awake()
		{
			_camera = GetComponent<Camera>();
			if (_camera)
				_camera.enabled = StartActivityState;
		}

		private void OnDonorEnabled()
		{
			SetActivity(true);
		}

		private void OnDonorDisabled()
		{
			SetActivity(false);
		}

		protected virtual void SetActivity(bool activity)
		{
			if (_camera)
				_camera.enabled = activity ^ Invert;
		}
	}
}
