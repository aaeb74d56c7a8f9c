/*
 * Lets other code offer nearby objects every frame, then turns the interact key into either a tap
 * action or a one-second hold that picks the object up. Offer fills a per-frame table, and Tick,
 * run once per frame, picks the nearest offer and feeds the key state to MoveGesture. On pickup, a
 * green copy of the object's meshes is built, the real renderers and colliders are switched off,
 * and Follow keeps the copy in front of the player using CarryHeading. A later press calls the
 * offer's Place callback, while Escape, invalid state, Abort or a failure ends through End, which
 * restores everything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tordaria.Modlist;

public static class MoveApi
{
    /// <summary>
    /// One offer for one frame, holding the callbacks to run for the object: Tap alone is enough
    /// for tap-only objects, while pickup needs both Begin and Place.
    /// </summary>
    private sealed class Candidate
    {
        internal Player Player;
        internal GameObject Root;
        internal GameObject[] Extras;
        internal float Distance;
        internal System.Action Tap;
        internal System.Action Cancel;
        internal System.Func<bool> Begin;
        internal System.Func<Vector3, Quaternion, bool> Place;
    }

    /// <summary>
    /// Keyed by root instance ID, so a second offer of the same object in one frame replaces the
    /// first.
    /// </summary>
    private static readonly Dictionary<int, Candidate> offered = [];
    private static readonly MoveGesture gesture = new();
    private static Candidate pending;
    private static Candidate active;
    private static string map;
    private static int scene;
    /// <summary>
    /// Starts far below any real frame count so Claiming is false until something is offered.
    /// </summary>
    private static int offerFrame = -100;
    private static GameObject ghost;
    private static Material green;
    private static readonly List<Renderer> hidden = [];
    private static readonly List<Collider> disabled = [];
    private static readonly List<Mesh> baked = [];
    private static Quaternion facing;
    private static Quaternion startingFacing;
    private static Vector3 startingLook;
    private static Vector3 lastLook;
    private static Vector3 placePosition;
    private static Bounds relativeBounds;

    /// <summary>
    /// Offers from the previous frame also count, so the claim holds whichever order this frame's
    /// offering code and Tick run in.
    /// </summary>
    internal static bool Claiming =>
        active != null || pending != null || offered.Count > 0 && offerFrame >= Time.frameCount - 1;

    internal static bool HoldingObject => active != null;

    public static bool IsCarrying(GameObject root)
    {
        return root && active != null && ReferenceEquals(active.Root, root);
    }

    /// <summary>
    /// Must be repeated every frame the object stays available, because the first offer of a new
    /// frame wipes the table. Offers from other players, inactive objects, bad distances, or with
    /// neither a tap nor a full begin/place pair are dropped silently.
    /// </summary>
    public static void Offer(Player player, GameObject root, GameObject[] extras,
        float distance, System.Action tap, System.Func<bool> begin,
        System.Func<Vector3, Quaternion, bool> place, System.Action cancel)
    {
        if (
            !player
            || player != Player._mainPlayer
            || !root
            || !root.activeInHierarchy
            || float.IsNaN(distance)
            || float.IsInfinity(distance)
            || distance < 0f
            || tap == null && (begin == null || place == null)
        ) {
            return;
        }
        if (offerFrame != Time.frameCount) {
            offered.Clear();
            offerFrame = Time.frameCount;
        }
        offered[root.GetInstanceID()] = new Candidate {
            Player = player,
            Root = root,
            Extras = extras,
            Distance = distance,
            Tap = tap,
            Begin = begin,
            Place = place,
            Cancel = cancel
        };
    }

    /// <summary>
    /// Yields the root, then each live extra once, skipping extras under the root because
    /// GetComponentsInChildren on the root already reaches them.
    /// </summary>
    private static IEnumerable<GameObject> Parts(Candidate c)
    {
        HashSet<GameObject> seen = [];
        if (c.Root && seen.Add(c.Root)) yield return c.Root;
        if (c.Extras != null)
            foreach (GameObject go in c.Extras)
                if (go && seen.Add(go) && !go.transform.IsChildOf(c.Root.transform)) yield return go;
    }

    public static void Complete(GameObject root)
    {
        if (IsCarrying(root)) End(false);
    }

    public static void Abort(GameObject root)
    {
        if (IsCarrying(root)) End(true);
    }

    private static bool Ready(Player p)
    {
        return p
            && p == Player._mainPlayer
            && p._currentGameCondition == GameCondition.IN_GAME
            && p._currentPlayerCondition == PlayerCondition.LOADED
            && !p._bufferingStatus
            && !p._isHidden;
    }

    /// <summary>
    /// Reads the game's interaction input, or the F key when no InputControlManager exists.
    /// </summary>
    internal static void Tick(bool menuClosed)
    {
        InputControlManager input = InputControlManager.current;
        Player player = Player._mainPlayer;
        bool held = input
            ? input.IsInteractionInput
            : Input.GetKey(KeyCode.F);
        bool down = input
            ? input.IsInteractionInputDown
            : Input.GetKeyDown(KeyCode.F);
        if (active != null) {
            // Leaving normal play, losing the object, or changing scene or map cancels the carry.
            if (
                !Ready(active.Player)
                || !active.Root
                || active.Root.scene.handle != scene
                || active.Player._mapName != map
            ) {
                End(true);
                return;
            }
            // Runs before the chat, menu and focus check so the preview keeps tracking while input
            // is ignored.
            Follow(active.Player);
            if (
                !menuClosed
                || active.Player._inChat
                || !Application.isFocused
            ) return;
            if (Input.GetKeyDown(KeyCode.Escape)) {
                End(true);
                return;
            }
            if (
                gesture.Poll(
                    Time.unscaledTime,
                    held,
                    down,
                    true,
                    true,
                    true
                )
                == MoveGestureEvent.Place
            ) {
                try {
                    // A false result from Place keeps the carry going so the player can try
                    // another spot.
                    if (active.Place(placePosition, facing)) End(false);
                }
                catch (System.Exception exception) {
                    Debug.LogException(exception);
                    End(true);
                }
            }
            return;
        }
        if (
            !menuClosed
            || !Ready(player)
            || player._inChat
            || !Application.isFocused
        ) {
            // Opening a menu or chat mid-press drops the pending gesture, so no tap or pickup
            // fires afterwards.
            gesture.Clear();
            pending = null;
            return;
        }
        // Equal distances are broken by the lower instance ID, so the choice does not depend on
        // dictionary order; with two offers at 1.5, IDs -200 and 40, the -200 one wins.
        if (down && offerFrame == Time.frameCount) {
            Candidate nearest = null;
            foreach (Candidate o in offered.Values)
                if (
                    nearest == null
                    || o.Distance < nearest.Distance
                    || o.Distance == nearest.Distance
                    && o.Root.GetInstanceID() < nearest.Root.GetInstanceID()
                )
                    nearest = o;
            if (nearest != null) {
                pending = nearest;
                gesture.Start(Time.unscaledTime);
            }
        }
        if (pending == null) return;
        Candidate current = null;
        // The pending object must still be offered in this very frame; once its owner stops
        // offering, the gesture is dropped on this poll without firing.
        bool eligible = pending.Root
            && offerFrame == Time.frameCount
            && offered.TryGetValue(pending.Root.GetInstanceID(), out current)
            && ReferenceEquals(current.Root, pending.Root);
        MoveGestureEvent gestureEvent = gesture.Poll(
            Time.unscaledTime,
            held,
            down,
            false,
            eligible,
            eligible && current.Begin != null && current.Place != null
        );
        if (!gesture.Pending) pending = null;
        if (!eligible) return;
        try {
            if (gestureEvent == MoveGestureEvent.Tap) {
                if (current.Tap != null) current.Tap();
            }
            else if (gestureEvent == MoveGestureEvent.PickUp) {
                PickUp(current, held);
            }
        }
        catch (System.Exception exception) {
            Debug.LogException(exception);
            End(true);
        }
    }

    /// <summary>
    /// Facing and look are captured before MakeGhost because it reads facing for the preview's
    /// rotation.
    /// </summary>
    private static void PickUp(Candidate c, bool held)
    {
        facing = startingFacing = c.Root.transform.rotation;
        startingLook = lastLook = FlatLook(c.Player, Vector3.zero);
        if (!MakeGhost(c)) return;
        // Active is set before Begin so that Begin can already call Complete or Abort on this
        // root.
        active = c;
        map = c.Player._mapName;
        scene = c.Root.scene.handle;
        // If the key is still down at pickup, placing waits for a release and a fresh press.
        gesture.Carried(held);
        bool accepted = c.Begin();
        if (!accepted) {
            End(false);
            return;
        }
        // Begin may have ended or replaced the carry itself, in which case nothing is hidden.
        if (!ReferenceEquals(active, c)) return;
        foreach (GameObject part in Parts(c)) {
            foreach (Renderer r in part.GetComponentsInChildren<Renderer>()) {
                // Only parts that were enabled are recorded, so End re-enables exactly those and
                // leaves already-hidden ones off.
                if (!r.enabled) continue;
                hidden.Add(r);
                r.enabled = false;
            }
            foreach (Collider col in part.GetComponentsInChildren<Collider>()) {
                if (!col.enabled) continue;
                disabled.Add(col);
                col.enabled = false;
            }
        }
        Follow(c.Player);
    }

    /// <summary>
    /// Builds the translucent copy and the box it takes up around the root's position. It returns
    /// false, leaving no preview, when no shader is found or no visible part has a mesh.
    /// </summary>
    private static bool MakeGhost(Candidate c)
    {
        ClearPreview();
        ghost = new GameObject("Sybero carry preview");
        ghost.transform.rotation = facing;
        ghost.transform.position = c.Root.transform.position;
        Shader shader = Shader.Find("Standard");
        if (!shader) shader = Shader.Find("Sprites/Default");
        if (!shader) {
            ClearPreview();
            return false;
        }
        green = new Material(shader) {
            color = new Color(0.20f, 1f, 0.36f, 0.47f)
        };
        // These settings switch the material to alpha blending without depth writes and move it
        // into the transparent queue, so the 0.47 alpha shows.
        green.SetOverrideTag("RenderType", "Transparent");
        green.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        green.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        green.SetInt("_ZWrite", 0);
        green.DisableKeyword("_ALPHATEST_ON");
        green.EnableKeyword("_ALPHABLEND_ON");
        green.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        green.renderQueue = 3000;
        bool measured = false;

        foreach (GameObject part in Parts(c)) {
            foreach (Renderer renderer in part.GetComponentsInChildren<Renderer>()) {
                if (!renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;
                Mesh mesh = null;
                if (renderer is SkinnedMeshRenderer skinned) {
                    mesh = new Mesh();
                    // Skinned meshes are baked into a new mesh in their current pose; these are
                    // kept in baked and destroyed by ClearPreview, whereas shared meshes are only
                    // referenced.
                    skinned.BakeMesh(mesh);
                    baked.Add(mesh);
                }
                else {
                    MeshFilter filter = renderer.GetComponent<MeshFilter>();
                    if (filter) mesh = filter.sharedMesh;
                }
                if (!mesh || mesh.subMeshCount == 0) continue;
                GameObject draw = new("preview mesh");
                draw.transform.SetParent(ghost.transform, false);
                draw.transform.position = renderer.transform.position;
                draw.transform.rotation = renderer.transform.rotation;
                // The ghost root has unit scale, so the part's world scale can be used as its
                // local scale.
                draw.transform.localScale = renderer.transform.lossyScale;
                MeshFilter meshFilter = draw.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = mesh;
                MeshRenderer visible = draw.AddComponent<MeshRenderer>();
                Material[] materials = new Material[mesh.subMeshCount];
                for (int i = 0; i < materials.Length; i++) materials[i] = green;
                visible.sharedMaterials = materials;
                visible.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                visible.receiveShadows = false;
                Bounds bounds = visible.bounds;
                // Bounds are stored relative to the ghost's position, and Follow later offsets
                // them from wherever the ghost is placed.
                bounds.center -= ghost.transform.position;
                if (measured) relativeBounds.Encapsulate(bounds);
                else {
                    relativeBounds = bounds;
                    measured = true;
                }
            }
        }
        if (!measured) ClearPreview();
        return measured;
    }

    /// <summary>
    /// Gives a unit horizontal direction, trying the camera, then the fallback, then the player's
    /// forward, then world forward. A vector counts only if its squared length exceeds 0.0025, that
    /// is, if it is longer than 0.05, so looking straight down falls through to the next choice.
    /// </summary>
    private static Vector3 FlatLook(Player player, Vector3 fallback)
    {
        Camera camera = Camera.main;
        if (camera) {
            Vector3 look = camera.transform.forward;
            look.y = 0f;
            if (look.sqrMagnitude > 0.0025f) return look.normalized;
        }
        if (fallback.sqrMagnitude > 0.0025f) return fallback;
        Vector3 forward = player.transform.forward;
        forward.y = 0f;
        return forward.sqrMagnitude > 0.0025f ? forward.normalized : Vector3.forward;
    }

    private static void Follow(Player player)
    {
        if (!ghost) return;
        Vector3 look = FlatLook(player, lastLook);
        lastLook = look;
        Quaternion turn = Quaternion.AngleAxis(
            CarryHeading.Turn(startingLook.x, startingLook.z, look.x, look.z),
            Vector3.up
        );
        // The object turns by the same yaw the camera has turned since pickup; a camera swung from
        // +Z to +X gives a 90° turn.
        facing = turn * startingFacing;
        Bounds bounds = relativeBounds;
        Vector3 e = bounds.extents;
        // Expresses the look direction in the frame the bounds were measured in, at the starting
        // rotation.
        Vector3 local = Quaternion.Inverse(turn) * look;
        float rear = CarryHeading.Rear(
            local.x,
            local.z,
            e.x,
            e.z,
            bounds.center.x,
            bounds.center.z
        );
        // Keeps at least 2 units between the player and the object's near side, or the
        // controller's horizontal half-size plus 1.4 if that is larger.
        float body = 2f;
        CharacterController controller = player.GetComponent<CharacterController>();
        if (controller && controller.enabled)
            body = Mathf.Max(body, Mathf.Max(controller.bounds.extents.x, controller.bounds.extents.z) + 1.4f);
        placePosition = player.transform.position + look * (rear + body);
        ghost.transform.rotation = facing;
        ghost.transform.position =
            placePosition + Vector3.up * (0.70f - Mathf.Min(0f, bounds.min.y));
    }

    private static void ClearPreview()
    {
        if (ghost) {
            ghost.SetActive(false);
            Object.Destroy(ghost);
        }
        ghost = null;
        if (green) Object.Destroy(green);
        green = null;
        foreach (Mesh mesh in baked) if (mesh) Object.Destroy(mesh);
        baked.Clear();
    }

    /// <summary>
    /// Active is cleared first so that Complete or Abort called from inside Cancel does nothing.
    /// The finally block empties the lists and removes the preview even if Cancel throws.
    /// </summary>
    private static void End(bool cancelled)
    {
        Candidate c = active;
        active = null;
        pending = null;
        gesture.Clear();
        try {
            foreach (Renderer r in hidden) if (r) r.enabled = true;
            foreach (Collider col in disabled) if (col) col.enabled = true;
            if (cancelled && c != null && c.Cancel != null) c.Cancel();
        }
        catch (System.Exception exception) {
            Debug.LogException(exception);
        }
        finally {
            hidden.Clear();
            disabled.Clear();
            ClearPreview();
        }
    }

    /// <summary>
    /// Resetting offerFrame makes Claiming false until the next offer.
    /// </summary>
    internal static void Shutdown()
    {
        End(true);
        offered.Clear();
        offerFrame = -100;
    }
}

/// <summary>
/// Timing state for one press: Pending covers the stretch from press until tap or pickup, and
/// armed, used while carrying, shows the key has been released since pickup.
/// </summary>
internal sealed class MoveGesture
{
    internal bool Pending { get; private set; }
    private float started;
    private bool armed;

    internal void Start(float now)
    {
        Pending = true;
        started = now;
    }

    internal void Clear()
    {
        Pending = false;
        armed = false;
    }

    internal void Carried(bool held)
    {
        Pending = false;
        armed = !held;
    }

    internal MoveGestureEvent Poll(
        float now,
        bool held,
        bool down,
        bool carrying,
        bool eligible,
        bool movable
    )
    {
        // While carrying, a release arms the gesture and a press while armed places the object.
        if (carrying) {
            if (!held) {
                armed = true;
                return MoveGestureEvent.None;
            }
            return armed && down ? MoveGestureEvent.Place : MoveGestureEvent.None;
        }
        if (!Pending) return MoveGestureEvent.None;
        if (!eligible) {
            Pending = false;
            return MoveGestureEvent.None;
        }
        // Pickup fires as soon as the hold reaches one second, without waiting for release; a
        // press at 10.0 gives PickUp at 11.0, while a release at 10.4 gives Tap.
        if (held && now - started >= 1f && movable) {
            Pending = false;
            return MoveGestureEvent.PickUp;
        }
        if (!held) {
            Pending = false;
            // A release after a second still counts as pickup in case the hold crossed the
            // threshold between polls; a release of a non-movable object is always a tap.
            return now - started >= 1f && movable
                ? MoveGestureEvent.PickUp
                : MoveGestureEvent.Tap;
        }
        return MoveGestureEvent.None;
    }
}

internal static class CarryHeading
{
    /// <summary>
    /// Signed yaw in degrees from the first horizontal direction to the second, from atan2 of their
    /// cross and dot products; from (0,1) to (1,0) the cross product is 1 and the dot product 0, so
    /// the result is +90.
    /// </summary>
    internal static float Turn(float fromX, float fromZ, float toX, float toZ)
    {
        return (float)(System.Math.Atan2(fromZ * toX - fromX * toZ, fromX * toX + fromZ * toZ)
            * (180 / System.Math.PI));
    }

    /// <summary>
    /// Gives how far the box reaches behind its pivot against direction (x, z): its half-width
    /// along that direction minus the centre's offset along it, and never below zero. With
    /// direction (0, 1), extents (1, 0.5) and centre (0, 0.2), that is 0.5 - 0.2 = 0.3.
    /// </summary>
    internal static float Rear(
        float x,
        float z,
        float extentX,
        float extentZ,
        float centerX,
        float centerZ
    )
    {
        return System.Math.Max(
            0f,
            System.Math.Abs(x) * extentX + System.Math.Abs(z) * extentZ
            - x * centerX - z * centerZ
        );
    }
}
