/*
 * Each frame copies the rotation of the camera named WorldCameraName onto this object.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
	public class LookAtCamera : MonoBehaviour
	{
		public Camera Target;
		public string WorldCameraName;

		protected void Start()
		{
			// Overwrites any Target set in the inspector, with null if no camera has that name, in
			// which case Update does nothing.
			Target = Camera.allCameras.FirstOrDefault(camera1 => camera1.name == WorldCameraName);
		}

		protected void Update()
		{
			if (!Target) return;

			transform.eulerAngles = Target.transform.eulerAngles;
		}
	}
}
