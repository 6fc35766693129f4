/*
 * Runs a scripted camera around a body from time-keyed shots. The caller passes elapsed time to
 * Update. The first time a rig belonging to the body's own viewer targets it without an override,
 * a Stand object is set as that rig's override camera. Each frame the Stand asks the owner for a
 * camera state, which is sampled from the shots, placed relative to the feet and forward, and
 * pulled in front of walls. Release hands the view back with a blend and destroys the Stand; after
 * that, Update never takes a rig again. ScreenClear lets callers wait until a fade to black has
 * mostly lifted.
 */
using System;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    public class IntroCamera {
        public struct Shot {
            public float time, yaw, distance, height, look, fov;
            public Shot(float time, float yaw, float distance, float height, float look, float fov = 60f) {
                this.time = time; this.yaw = yaw; this.distance = distance; this.height = height; this.look = look; this.fov = fov;
            }
        }

        /// <summary>
        /// Read by reflection. If the field isn't found, ScreenClear depends only on fadeCount.
        /// </summary>
        private static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager).GetField("alpha", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo lerpCameraState = typeof(CameraRigController).GetField("lerpCameraState", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        /// <summary>
        /// A fade alpha at or below 0.6 counts as clear.
        /// </summary>
        private const float clearEnough = 0.6f;

        public static bool ScreenClear() {
            if (FadeToBlackManager.fadeCount > 0) return false;
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }

        private readonly GameObject body;
        private readonly Vector3 feet, forward;
        private readonly Shot[] shots;
        private CameraRigController rig;
        private Stand stand;
        private bool released;
        private float time;

        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward, params Shot[] shots) {
            this.body = body;
            this.feet = feet;
            forward.y = 0f;
            // Forward is flattened onto the ground plane. Straight up or zero flattens to nearly
            // nothing and falls back to world forward.
            this.forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            this.shots = shots;
        }

        public void Update(float time) {
            this.time = time;
            // Once a rig is held or the camera is released, later calls only advance the time that
            // the shots are sampled at.
            if (rig || released) return;
            // only the rig of the viewer whose own body this is gets the shot
            foreach (CameraRigController candidate in CameraRigController.readOnlyInstancesList) {
                if (!candidate || candidate.target != body || candidate.hasOverride || !Own(candidate)) continue;
                rig = candidate;
                // Turned back on in Release.
                rig.enableFading = false;
                stand = Stand.Create(this, body);
                // A blend of 0 cuts straight to the first shot.
                rig.SetOverrideCam(stand, 0f);
                return;
            }
        }

        private bool Own(CameraRigController candidate) {
            CharacterBody viewed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return viewed && viewed.gameObject == body;
        }

        public void Release(float blend) {
            released = true;
            if (rig) {
                rig.enableFading = true;
                if (stand && rig.IsOverrideCam(stand)) {
                    // the rig is pointed along forward while the override is dropped, then its held state is restored
                    CameraState held = rig.currentCameraState;
                    CameraState seed = held;
                    seed.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = seed;
                    rig.SetOverrideCam(null, blend);
                    // The interpolation state is also set to the held state, so both it and
                    // currentCameraState keep the view as it was. It is skipped if the field isn't
                    // found.
                    if (lerpCameraState != null) lerpCameraState.SetValue(rig, held);
                    rig.currentCameraState = held;
                }
                rig = null;
            }
            // Runs even when no rig was acquired. The Stand may already be gone if it destroyed
            // itself after the body was lost.
            if (stand) UnityEngine.Object.Destroy(stand.gameObject);
            stand = null;
        }

        private void GetCameraState(ref CameraState cameraState) {
            Shot shot = Sample(time);
            // The shot is read as an orbit. Yaw turns the flattened forward about up; with yaw 90,
            // distance 6, height 1.2 and look 1, the camera sits a quarter turn round, 6 units out
            // and 1.2 above the feet, aimed at a point 1 above them.
            Vector3 anchor = feet + Vector3.up * shot.look, place = feet + Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance + Vector3.up * shot.height;
            Vector3 toward = place - anchor;
            float length = toward.magnitude;
            // pulled in front of level geometry
            if (length > 0.01f && Physics.SphereCast(anchor, 0.3f, toward / length, out RaycastHit wall, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) place = anchor + toward / length * Mathf.Max(0.8f, wall.distance);
            cameraState.position = place;
            cameraState.rotation = Quaternion.LookRotation(anchor - place);
            cameraState.fov = shot.fov;
        }

        /// <summary>
        /// Shots are read as sorted by ascending time. Before the first shot, the first is held;
        /// after the last, the last is held. Between two shots, every value is eased with
        /// SmoothStep. For example, shots at 0 s (yaw 0) and 2 s (yaw 90) give yaw 45 at 1 s.
        /// </summary>
        private Shot Sample(float t) {
            // A fallback framing used when no shots were given.
            if (shots.Length == 0) return new Shot(0f, 0f, 6f, 1.2f, 1f);
            if (t <= shots[0].time) return shots[0];
            for (int i = 1; i < shots.Length; i++) {
                Shot next = shots[i];
                if (t >= next.time) continue;
                Shot prev = shots[i - 1];
                // Equal times are guarded by the 0.001 floor, so the division never divides by
                // zero.
                float u = Mathf.SmoothStep(0f, 1f, (t - prev.time) / Mathf.Max(0.001f, next.time - prev.time));
                return new Shot(t, Mathf.Lerp(prev.yaw, next.yaw, u), Mathf.Lerp(prev.distance, next.distance, u), Mathf.Lerp(prev.height, next.height, u), Mathf.Lerp(prev.look, next.look, u), Mathf.Lerp(prev.fov, next.fov, u));
            }
            return shots[shots.Length - 1];
        }

        /// <summary>
        /// The override camera provider. It destroys itself once the body is gone, blocks mouse
        /// look and the HUD, but leaves movement control to the player.
        /// </summary>
        private class Stand : MonoBehaviour, ICameraStateProvider {
            private IntroCamera owner;
            private GameObject body;

            public static Stand Create(IntroCamera owner, GameObject body) {
                Stand stand = new GameObject("IntroCamera").AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            private void Update() { if (!body) Destroy(gameObject); }
            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState) { owner.GetCameraState(ref cameraState); }
            public bool IsUserLookAllowed(CameraRigController cameraRigController) { return false; }
            public bool IsUserControlAllowed(CameraRigController cameraRigController) { return true; }
            public bool IsHudAllowed(CameraRigController cameraRigController) { return false; }
        }
    }
}
