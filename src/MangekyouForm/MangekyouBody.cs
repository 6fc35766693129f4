/*
 * Runs on a character body and does three jobs. On the server, while the body is transformed, it
 * marks enemies the player looks at, once every 0.2 s. On the peer with authority, it turns each
 * new precognition dodge buff into a sideways slide. Wherever the component runs, it draws a blood
 * tear from the eye. FixedUpdate drives the marking timer and catches the moment the dodge buff
 * appears, using hadDodge. LateUpdate creates the tear through CreateTear on first need and fits
 * its length, width and alpha to the gauge. Components are cached in Awake and the eye bone in
 * Start, and OnDestroy removes the tear's separate GameObject.
 */
using System.Linq;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;
using SasukeMangekyouMod.Forms;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    // body behaviours, precognition, blood tears
    public class MangekyouBody : MonoBehaviour
    {
        /// <summary>
        /// Dark red base for the tear. LateUpdate copies it and changes only the alpha, and the tip
        /// gets 70% of that alpha.
        /// </summary>
        private static readonly Color bloodColor = new Color(0.55f, 0.02f, 0.04f, 1f);

        private CharacterBody body;
        private InputBankTest inputBank;
        private CharacterMotor motor;
        private Transform eyePoint;
        /// <summary>
        /// Seconds left before the next gaze sweep. Because it starts at zero, the first sweep runs
        /// on the first server tick spent in the form.
        /// </summary>
        private float gazeTimer;
        /// <summary>
        /// The dodge buff state from the previous tick, so Slide runs once when the buff appears
        /// rather than on every tick it lasts.
        /// </summary>
        private bool hadDodge;

        /// <summary>
        /// Offsets in metres from EyePoint to the tear's start: sideways along -right, then
        /// forward, then down. eyeBelow also sets the widest tear width.
        /// </summary>
        private const float eyeSide = 0.032f;

        private const float eyeFront = 0.028f;

        private const float eyeBelow = 0.012f;

        // Built in code, one line from the eye down.
        private LineRenderer tear;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
            motor = GetComponent<CharacterMotor>();
        }

        private void Start()
        {
            var modelTransform = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            var childLocator = modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
            // If any link in the chain is missing, eyePoint stays null and LateUpdate keeps the
            // tear hidden.
            eyePoint = childLocator ? childLocator.FindChild("EyePoint") : null;
        }

        private void FixedUpdate()
        {
            if (!body) return;

            // Marking runs only on the server and only while transformed. Outside the form the
            // timer does not count down.
            if (NetworkServer.active && MangekyouContent.IsTransformed(body))
            {
                gazeTimer -= Time.fixedDeltaTime;
                if (gazeTimer <= 0f)
                {
                    gazeTimer = MangekyouStaticValues.gazeMarkInterval;
                    MarkGaze();
                }
            }

            // Only the peer with authority over the body changes its motor velocity, so the slide
            // is triggered there.
            if (body.hasEffectiveAuthority && MangekyouContent.precognitionDodgeBuff)
            {
                bool hasDodge = body.HasBuff(MangekyouContent.precognitionDodgeBuff);
                if (hasDodge && !hadDodge)
                    Slide();
                hadDodge = hasDodge;
            }
        }

        /// <summary>
        /// Gives the mark buff for 6 s to living enemies in line of sight within 40 m and 12
        /// degrees of the aim ray, at most genjutsuMaxTargets (6) of them. Sorting by angle means
        /// that when more are found, the ones nearest the crosshair are kept. Sweeping every 0.2 s
        /// re-applies the buff to anything still in view.
        /// </summary>
        private void MarkGaze()
        {
            if (!inputBank) return;
            var aim = inputBank.GetAimRay();
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = MangekyouStaticValues.gazeMarkRange,
                maxAngleFilter = MangekyouStaticValues.gazeMarkAngle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);

            foreach (var hurtBox in search.GetResults().Take(MangekyouStaticValues.genjutsuMaxTargets))
            {
                var enemy = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
                if (enemy && enemy.healthComponent.alive)
                    enemy.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, 6f);
            }
        }

        /// <summary>
        /// Pushes the body sideways, at right angles to the flat aim direction, to the left or
        /// right at random. Cross(up, side) gives a horizontal perpendicular, and the speed of 14
        /// is added to the current velocity rather than replacing it.
        /// </summary>
        private void Slide()
        {
            if (!motor || !inputBank) return;
            var side = inputBank.aimDirection;
            side.y = 0f;
            // Aiming almost straight up or down leaves a horizontal part shorter than 0.1, so the
            // body's forward is used instead.
            if (side.sqrMagnitude < 0.01f) side = transform.forward;
            var slide = Vector3.Cross(Vector3.up, side.normalized) * (Random.value < 0.5f ? -1f : 1f);
            motor.velocity += slide * MangekyouStaticValues.precognitionSlideSpeed;
        }

        private void LateUpdate()
        {
            // Tears show while transformed, while FormController.Shown reports the form, or while
            // blind. In every other case the line is hidden, not destroyed.
            bool active = MangekyouContent.IsTransformed(body) || FormController.Shown(body);
            bool blind = MangekyouContent.IsBlind(body);
            if (!eyePoint || !SasukeAssets.bloodMaterial || !(active || blind)) // no material, no tears
            {
                if (tear) tear.enabled = false;
                return;
            }

            // fade grows as the gauge empties, and blind always gives 1. A gauge of 25 out of 100
            // gives fade 0.75, which below yields length 0.06, width 0.0105 and alpha about 0.89.
            float fade = blind ? 1f : 1f - Mathf.Clamp01(body.GetBuffCount(MangekyouContent.gaugeBuff) /
                                                         MangekyouStaticValues.gaugeMax);
            if (!tear) CreateTear();
            tear.enabled = true;

            // down the cheek, not into the eye
            var down = -eyePoint.up;
            var forward = eyePoint.forward;
            var start = eyePoint.position - eyePoint.right * eyeSide + forward * eyeFront + down * eyeBelow;
            float length = Mathf.Lerp(0.015f, 0.075f, fade);
            tear.SetPosition(0, start);
            // The middle point sits 0.004 forward and the tip 0.002 forward, so the line bows
            // slightly away from the face.
            tear.SetPosition(1, start + down * length * 0.5f + forward * 0.004f);
            tear.SetPosition(2, start + down * length + forward * 0.002f);
            tear.widthMultiplier = Mathf.Lerp(0.006f, eyeBelow, fade);

            var color = bloodColor;
            color.a = Mathf.Lerp(0.55f, 1f, fade);
            tear.startColor = color;
            tear.endColor = new Color(color.r, color.g, color.b, color.a * 0.7f);
        }

        /// <summary>
        /// Builds the three-point line on its own unparented GameObject. Positions are in world
        /// space and are rewritten every LateUpdate, and the width curve is scaled by the
        /// widthMultiplier set there.
        /// </summary>
        private void CreateTear()
        {
            var holder = new GameObject("SasukeBloodTear");
            tear = holder.AddComponent<LineRenderer>();
            tear.useWorldSpace = true;
            tear.positionCount = 3;
            tear.sharedMaterial = SasukeAssets.bloodMaterial;
            tear.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.8f),
                new Keyframe(0.7f, 1f),
                new Keyframe(1f, 0.5f));  // and it falls away towards the tip
            tear.textureMode = LineTextureMode.Stretch;
            tear.alignment = LineAlignment.View;
            tear.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            tear.receiveShadows = false;
        }

        private void OnDestroy()
        {
            // The holder is not a child of the body, so it is destroyed here or it would remain in
            // the scene.
            if (tear) Destroy(tear.gameObject);
        }
    }
}
