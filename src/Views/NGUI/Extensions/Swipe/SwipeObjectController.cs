/*
 * Spins a target transform around the world vertical axis as the pointer drags horizontally, and
 * resets it to a default Euler rotation. While enabled it listens to the scene loader's dirty
 * event; each time, it finds the target by tag and moves its ModuleLoaded subscription from the
 * previous target's loader to the new one, so the reset also happens whenever the target's module
 * loads. OnDisable removes the subscription that OnEnabling adds, so repeated enabling does not
 * stack handlers.
 */
using Assets.Dependencies.Logging;
using UnityEngine;
using Assets.Views.Base.Common.Misc.Managing;
using Assets.Model.Common.Logging;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    /// <summary>
    /// Rotates target object by delta.x;
    /// </summary>
    public class SwipeObjectController : SwipeController
    {
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The Vector2 default converts to a zero Vector3, so the default reset is the identity
        /// rotation.
        /// </summary>
        public Vector3 DefaultRotationPos = default(Vector2);
        public Transform Target;
        public SceneLoader Loader;
        public string TargetTag;

        public float RotationRate;

        private ModuleLoader _targetModulLoader;

        protected void Awake()
        {
            if (Loader == null)
            {
                // Only logged: without a Loader the target is never looked up, and drags stay
                // ignored unless Target is assigned directly.
                Log.Error("SwipeObjectController: Loader is NULL");
            }

            if (string.IsNullOrEmpty(TargetTag))
            {
                Log.Debug("SwipeObjectController: TargetTag is Empty");
            }
        }

        protected override void OnEnabling()
        {
            if (Loader != null)
            {
                Loader.SceneIsDirty += SetTarget;
            }

            // Does nothing until a target has been found or assigned.
            SetDefaultRotation();
        }

        private void OnDisable()
        {
            if (Loader != null)
            {
                Loader.SceneIsDirty -= SetTarget;
            }
        }

        private void SetTarget(GameObject[] sceneRoots)
        {
            // An empty or missing list of scene roots leaves the current target untouched.
            if (sceneRoots == null || sceneRoots.Length == 0)
            {
                return;
            }

            var targetObject = GameObject.FindGameObjectWithTag(TargetTag);

            if (targetObject == null)
            {
                Log.Debug("SwipeObjectController: Target was not found by Tag " + TargetTag);
                return;
            }

            Target = targetObject.transform;

            // Detached first so the previous target's loader can no longer reset the rotation of
            // the new target.
            if (_targetModulLoader != null)
            {
                _targetModulLoader.ModuleLoaded -= SetDefaultRotation;
            }
            
            _targetModulLoader = Target.GetComponent<ModuleLoader>();

            if (_targetModulLoader == null)
            {
                Log.Debug("SwipeObjectController: Target object has no ModuleLoader component");
                return;
            }
            
            _targetModulLoader.ModuleLoaded += SetDefaultRotation;
        }

        /// <summary>
        /// Example: RotationRate 0.5 and delta.x 20 turn the target by -10 degrees around world Y.
        /// </summary>
        public override void OnDrag( Vector2 delta )
        {
            if ( Target == null )
            {
                return;
            }

            // Horizontal drag spins the target about the world up axis only.
            Target.Rotate( 0f, - delta.x * RotationRate, 0f, Space.World );
        }

        private void SetDefaultRotation()
        {
            if ( Target != null )
            {
                // The vector's components are Euler angles in degrees.
                Target.rotation = Quaternion.Euler( DefaultRotationPos );
            }
        }
    }
}
