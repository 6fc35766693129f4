// Stand-in for the game (RoR2): the camera rig that follows a player's body, with override cameras.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> instances = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instances.AsReadOnly();
        public GameObject target;
        public NetworkUser viewer;
        public bool enableFading = true;
        public CameraState currentCameraState = new CameraState { rotation = Quaternion.identity, fov = 60f };
        private CameraState lerpCameraState;
        private ICameraStateProvider overrideCam;
        private float overrideLerpDuration;
        public bool hasOverride => overrideCam != null;

        /// <summary>
        /// lerpDuration is only stored here, so the camera switches to the override at once; in the
        /// game the camera blends from the stored state to the override over that many seconds.
        /// </summary>
        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f)
        {
            lerpCameraState = currentCameraState;
            overrideCam = newOverrideCam;
            overrideLerpDuration = lerpDuration;
        }
        public bool IsOverrideCam(ICameraStateProvider testOverrideCam) => overrideCam == testOverrideCam;

        private void OnEnable() => instances.Add(this);
        private void OnDisable() => instances.Remove(this);

        // Places the camera: the override's state, else behind the target.
        private void LateUpdate()
        {
            if (overrideCam is Object o && !o) overrideCam = null;
            var state = currentCameraState;
            if (overrideCam != null) overrideCam.GetCameraState(this, ref state);
            else if (target)
            {
                var forward = target.transform.forward;
                state.position = target.transform.position - forward * 6f + Vector3.up * 2f;
                state.rotation = Quaternion.LookRotation(target.transform.position + Vector3.up - state.position);
            }
            currentCameraState = state;
        }
    }
}
