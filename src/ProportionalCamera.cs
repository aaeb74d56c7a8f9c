/*
 * Scales the camera's follow height and zoom distances by the local player's armature Y scale
 * while any owner has switched it on. Install rewrites four game camera methods so that chosen
 * field reads and float literals pass, with the patched instance, through Height or Distance,
 * which multiply by LocalBodySize. A late-running sampler caches the armature scale each frame for
 * that lookup. Shutdown removes the patches and clears owners and cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Tordaria.Modlist
{
    internal static class ProportionalCamera
    {
        /// <summary>
        /// Feature names that want scaling; scaling is active only while this is non-empty, and
        /// ordinal comparison makes names case-sensitive.
        /// </summary>
        static readonly HashSet<string> Owners = new(StringComparer.Ordinal);
        static Harmony hooks;
        static Transform sampledRig;
        /// <summary>
        /// Starts at -10 so no frame counts as freshly sampled before the first capture.
        /// </summary>
        static int sampledFrame = -10;
        static float sampledSize = 1f;

        internal static void CaptureRenderedSize()
        {
            // Skips sampling while disabled; a stale cache is harmless because LocalBodySize
            // checks the frame number.
            if (Owners.Count == 0) return;
            var player = Player._mainPlayer;
            var race = player && player._pVisual ? player._pVisual._playerRaceModel : null;
            sampledRig = race ? race._armatureTransform : null;
            sampledFrame = Time.frameCount;
            sampledSize = sampledRig ? SafeSize(sampledRig.localScale.y) : 1f;
        }

        internal static void Set(string owner, bool enabled)
        {
            // Null or empty owners are ignored; since owners form a set, enabling twice needs only
            // one disable.
            if (string.IsNullOrEmpty(owner)) return;
            if (enabled) Owners.Add(owner); else Owners.Remove(owner);
        }

        /// <summary>
        /// After each positionAdjust read it pushes this and calls Height, so the stack holds
        /// (offset, camera) in Height's parameter order. The count check makes patching fail,
        /// rather than scale the wrong spot, unless CameraReset has one read and the other patched
        /// method two.
        /// </summary>
        static IEnumerable<CodeInstruction> Follow(IEnumerable<CodeInstruction> source, MethodBase __originalMethod)
        {
            var offsets = AccessTools.Field(typeof(CameraFunction), "positionAdjust");
            var adjusted = 0;
            foreach (var op in source)
            {
                yield return op;
                if (!Read(op, offsets)) continue;

                adjusted++;
                yield return new CodeInstruction(OpCodes.Ldarg_0);
                yield return Call(nameof(Height));
            }
            if (adjusted != (__originalMethod.Name == nameof(CameraFunction.CameraReset) ? 1 : 2))
                throw new InvalidOperationException(
                    "Unexpected camera follow offsets.");
        }

        static IEnumerable<CodeInstruction> Dolly(IEnumerable<CodeInstruction> source)
        {
            var max = AccessTools.Field(typeof(CameraCollision), "maxDistance");
            var min = AccessTools.Field(typeof(CameraCollision), "minDistance");
            var outer = 0; var inner = 0; var limit = 0;
            foreach (var op in source)
            {
                yield return op;
                // Only the fourth and fifth maxDistance reads are scaled, plus every minDistance
                // read and the 2.75 literal; at size 1.5, 2.75 becomes 4.125.
                var zoom = Read(op, max) && ++outer > 3
                    || Read(op, min) && ++inner > 0
                    || (Constant(op, 2.75f) && ++limit > 0);
                if (!zoom) continue;

                yield return new CodeInstruction(OpCodes.Ldarg_0);
                yield return Call(nameof(Distance));
            }
            // outer counts all maxDistance reads, scaled or not, so exactly five are expected.
            if (outer != 5 || inner != 1 || limit != 1)
                throw new InvalidOperationException(
                    "Unexpected camera zoom fields.");
        }

        static IEnumerable<CodeInstruction> Probe(IEnumerable<CodeInstruction> source)
        {
            var distance = AccessTools.Field(typeof(CameraCollision), "maxDistance");
            var hits = 0;
            foreach (var op in source)
            {
                yield return op;
                // Every maxDistance read and every 0.6 literal is scaled; exactly two such sites
                // in total are expected.
                if (!Read(op, distance) && !Constant(op, .6f)) continue;

                hits++;
                yield return new CodeInstruction(OpCodes.Ldarg_0);
                yield return Call(nameof(Distance));
            }
            if (hits != 2) throw new InvalidOperationException(
                "Unexpected camera obstruction probe.");
        }

        static bool Read(CodeInstruction op, FieldInfo field) =>
            op.opcode == OpCodes.Ldfld && Equals(op.operand, field);

        static bool Constant(CodeInstruction op, float value) =>
            op.opcode == OpCodes.Ldc_R4 && Equals(op.operand, value);

        /// <summary>
        /// Emits a static call; Height and Distance take the original value first and the patched
        /// instance second, matching stack order.
        /// </summary>
        static CodeInstruction Call(string name) =>
            new(OpCodes.Call, AccessTools.Method(typeof(ProportionalCamera), name));

        static Vector3 Height(Vector3 value, CameraFunction camera)
        {
            // Only Y is scaled: a body size of 2 turns an offset (0, 1.5, -3) into (0, 3, -3).
            if (Owners.Count > 0) value.y *= LocalBodySize(camera);
            return value;
        }

        static float Distance(float value, CameraCollision collision)
        {
            // Other CameraCollision instances keep their values; the factor comes from the current
            // CameraFunction.
            return Owners.Count > 0 && collision == CameraCollision._current
                ? value * LocalBodySize(CameraFunction._current) : value;
        }

        static void Patch(Harmony h, Type type, string name, string rewrite)
        {
            MethodInfo original = AccessTools.Method(type, name);
            if (original == null) throw new MissingMethodException(type.Name, name);
            h.Patch(original, transpiler: new HarmonyMethod(typeof(ProportionalCamera), rewrite));
        }

        internal static void Install()
        {
            // Repeated calls do nothing once patching succeeded.
            if (hooks != null) return;
            var harmony = new Harmony("tordaria.modlist.proportional-camera");
            try
            {
                Patch(harmony, typeof(CameraFunction), nameof(CameraFunction.FollowTargetObj), nameof(Follow));
                Patch(harmony, typeof(CameraFunction), nameof(CameraFunction.CameraReset), nameof(Follow));
                Patch(harmony, typeof(CameraCollision), "LateUpdate",
                    nameof(Dolly));
                Patch(harmony, typeof(CameraCollision),
                    "Handle_DetectGroundLayer", nameof(Probe));
                hooks = harmony;
            }
            catch
            {
                // Removes any patch already applied so a failed install changes nothing; hooks
                // stays null, so Install can be retried.
                harmony.UnpatchSelf();
                throw;
            }
        }

        internal static void Shutdown()
        {
            Owners.Clear();
            sampledRig = null;
            sampledFrame = -10;
            if (hooks == null) return;
            hooks.UnpatchSelf();
            hooks = null;
        }

        internal static float LocalBodySize(CameraFunction camera)
        {
            var player = Player._mainPlayer;
            // Override modes and cameras following anything but the local player get a factor of
            // 1.
            if (!camera || !player || camera._initCameraOverride
                || camera._CameraFollowObj != player.transform)
                return 1;

            var race = player._pVisual ? player._pVisual._playerRaceModel : null;
            var rig = race ? race._armatureTransform : null;
            if (!rig) return 1;
            // Uses the cached size when it was sampled for this rig in this or the previous frame,
            // otherwise reads the scale live.
            return rig == sampledRig
                && Time.frameCount - sampledFrame <= 1
                ? sampledSize
                : SafeSize(rig.localScale.y);
        }

        static float SafeSize(float size)
        {
            // Zero, negative, infinite and NaN scales fall back to 1, since NaN fails the
            // comparison.
            return size > 0 && !float.IsInfinity(size) ? size : 1;
        }
    }

    /// <summary>
    /// The very high execution order makes this LateUpdate run after most other scripts, so the
    /// sample reflects that frame's final scale.
    /// </summary>
    [DefaultExecutionOrder(32760)]
    public sealed class FinalBodySizeSampler : MonoBehaviour
    {
        void LateUpdate() => ProportionalCamera.CaptureRenderedSize();
    }
}
