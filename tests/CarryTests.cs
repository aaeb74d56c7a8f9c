/*
 * Drives the carry feature through its public calls. Crates offer themselves to the player every
 * frame, then F is tapped or held. The tests check which callbacks fire, that the crate's renderer
 * and collider are hidden while it is carried, and that a preview appears and turns with the
 * camera. The last test calls the gesture timer and heading helpers directly with fixed numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Tordaria.Modlist;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Modlist.Tests;

/// <summary>An add-on's crate, offered every frame at a set distance.</summary>
sealed class Offerer : MonoBehaviour {
    /// <summary>
    /// Shared by every Offerer, so each entry is prefixed with the object's name; tests clear it
    /// after loading the world.
    /// </summary>
    internal static readonly List<string> Calls = new();
    internal float Distance = 1f;
    internal bool Accept = true;
    internal Vector3 PlacedAt;
    /// <summary>
    /// Offers again in every Update, so the offer lasts only while the component does; place stores
    /// the position it was given and returns Accept, which lets a test refuse placement.
    /// </summary>
    void Update() => MoveApi.Offer(Player._mainPlayer, gameObject, null, Distance,
        () => Calls.Add(name + " tap"), () => { Calls.Add(name + " begin"); return true; },
        (at, facing) => { Calls.Add(name + " place"); PlacedAt = at; return Accept; }, () => Calls.Add(name + " cancel"));
}

public class CarryTests {
    static Offerer Crate(string name, float distance = 1f) {
        var crate = new GameObject(name);
        crate.transform.position = new Vector3(0f, 0f, 2f);
        // A unit mesh centred half a unit up puts the crate's base on its origin at z 2; the
        // renderer and collider are what carrying hides.
        crate.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, .5f, 0f), Vector3.one) };
        crate.AddComponent<MeshRenderer>(); crate.AddComponent<BoxCollider>();
        var offerer = crate.AddComponent<Offerer>(); offerer.Distance = distance;
        return offerer;
    }

    /// <summary>
    /// Stepping one more frame after the release lets the gesture see the key come up before the
    /// caller checks anything.
    /// </summary>
    static void Hold(float seconds) { Host.Hold(KeyCode.F); Host.Run(seconds); Host.Release(); Host.Step(); }

    static Transform Preview() => Object.FindObjectsOfType<Transform>().SingleOrDefault(t => t.gameObject.name == "Sybero carry preview");

    static Offerer PickedUp() {
        World.Load(); Offerer.Calls.Clear();
        var crate = Crate("crate"); Host.Step();
        // 1.1 seconds passes the one-second pick-up threshold that the gesture test pins down.
        Hold(1.1f);
        Assert.True(MoveApi.IsCarrying(crate.gameObject));
        return crate;
    }

    [Fact]
    public void TapHoldToPickUpAndPressAgainToPlace() {
        var player = World.Load(); Offerer.Calls.Clear();
        var crate = Crate("crate"); Host.Step();
        Hold(.3f);
        Assert.Equal(new[] { "crate tap" }, Offerer.Calls);
        Hold(1.1f);
        Assert.Equal("crate begin", Offerer.Calls.Last());
        Assert.False(crate.GetComponent<MeshRenderer>().enabled);
        Assert.False(crate.GetComponent<BoxCollider>().enabled);
        Assert.NotNull(Preview());
        World.Press(KeyCode.F);
        Assert.Equal("crate place", Offerer.Calls.Last());
        Assert.Equal(2.5f, crate.PlacedAt.z, 3);
        Assert.False(MoveApi.IsCarrying(crate.gameObject));
        Assert.True(crate.GetComponent<MeshRenderer>().enabled);
        Assert.True(crate.GetComponent<BoxCollider>().enabled);
        Assert.Null(Preview());
        // The F presses were taken by carrying, so the game's own interaction never ran.
        Assert.Equal(0, player.GetComponent<PlayerInteract>()._interactions);
    }

    [Fact]
    public void RefusedPlaceKeepsCarryingAndEscLeavingPlayAMapChangeOrAbortCancel() {
        var crate = PickedUp(); crate.Accept = false;
        World.Press(KeyCode.F);
        Assert.True(MoveApi.IsCarrying(crate.gameObject));
        // Esc ends the carry with cancel rather than opening the game's menu.
        World.Press(KeyCode.Escape);
        Assert.Equal("crate cancel", Offerer.Calls.Last());
        Assert.True(crate.GetComponent<MeshRenderer>().enabled);
        Assert.False(World.Player._inUI);
        crate = PickedUp(); World.Player._mapName = "Elsewhere"; Host.Step();
        Assert.Equal("crate cancel", Offerer.Calls.Last());
        crate = PickedUp(); World.Player._currentGameCondition = GameCondition.NONE; Host.Step();
        Assert.Equal("crate cancel", Offerer.Calls.Last());
        crate = PickedUp(); MoveApi.Abort(crate.gameObject);
        Assert.Equal("crate cancel", Offerer.Calls.Last());
        // Complete ends the carry without calling cancel, so the last recorded call stays the
        // begin.
        crate = PickedUp(); MoveApi.Complete(crate.gameObject);
        Assert.Equal("crate begin", Offerer.Calls.Last());
        Assert.False(MoveApi.IsCarrying(crate.gameObject));
    }

    [Fact]
    public void NearestOfferWinsAndEqualDistancesGoToTheLowerInstanceId() {
        World.Load(); Offerer.Calls.Clear();
        // "first" has the lower instance id, but "second" offers before it in each frame.
        var first = new GameObject("first");
        // The distances are 2, 1.5 and 1.5. The two 1.5 offers tie and the lower instance id
        // breaks the tie, so only first gets the tap.
        Crate("far", 2f); Crate("second", 1.5f); first.AddComponent<Offerer>().Distance = 1.5f; Host.Step();
        Hold(.2f);
        Assert.Equal(new[] { "first tap" }, Offerer.Calls);
    }

    [Fact]
    public void TurningTheCameraTurnsThePreview() {
        PickedUp();
        // A 90 degree turn about up maps forward from +Z to +X, and the preview must follow.
        CameraFunction._current.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up); Host.Step();
        var forward = Preview().forward;
        Assert.Equal(1f, forward.x, 3);
        Assert.Equal(0f, forward.z, 3);
    }

    [Fact]
    public void GestureTimingAndHeadingGeometry() {
        var gesture = new MoveGesture();
        gesture.Start(10f);
        Assert.Equal(MoveGestureEvent.Tap, gesture.Poll(10.4f, false, false, false, true, true));
        gesture.Start(10f);
        // Still held at 0.9 s gives nothing; at exactly 1 s it becomes a pick-up, so the threshold
        // is inclusive.
        Assert.Equal(MoveGestureEvent.None, gesture.Poll(10.9f, true, false, false, true, true));
        Assert.Equal(MoveGestureEvent.PickUp, gesture.Poll(11f, true, false, false, true, true));
        gesture.Start(10f);
        // Released after 1.5 s, the gesture still counts as a pick-up.
        Assert.Equal(MoveGestureEvent.PickUp, gesture.Poll(11.5f, false, false, false, true, true));
        gesture.Start(10f);
        // With the last argument false, even a two-second press comes back as a tap.
        Assert.Equal(MoveGestureEvent.Tap, gesture.Poll(12f, false, false, false, true, false));
        Assert.Equal(90f, CarryHeading.Turn(0f, 1f, 1f, 0f), 3);
        Assert.Equal(.3f, CarryHeading.Rear(0f, 1f, 1f, .5f, 0f, .2f), 3);
    }
}
