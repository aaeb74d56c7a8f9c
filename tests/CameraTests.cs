/*
 * Checks the proportional camera on a player whose armature is stretched to twice its height. With
 * the mode on, follow height and zoom distance double. With it off, or while the camera follows
 * another object, they go back to the size-1 values of 1.6 and 5.75. A second test pins down how
 * body size is read from the armature's Y scale.
 */
using System;
using Tordaria.Modlist;
using UnityEngine;
using Xunit;

namespace Modlist.Tests;

public class CameraTests {
    static float Height(Player player) => CameraFunction._current.transform.position.y - player.transform.position.y;
    static float Distance() => -CameraCollision._current.transform.localPosition.z;
    /// <summary>
    /// Pitches about X by minus the arcsine of rise, so the camera's forward vector gets a Y
    /// component equal to rise: .5 gives a 30 degree upward look.
    /// </summary>
    static Quaternion LookingUp(float rise) => Quaternion.AngleAxis(-MathF.Asin(rise) * 180f / MathF.PI, new Vector3(1f, 0f, 0f));

    [Fact]
    public void ProportionalCameraScalesFollowHeightAndZoomByTheArmatureScale() {
        Player player = null;
        Assert.DoesNotContain("Proportional camera unavailable", World.Logged(() => player = World.Load()));
        player._pVisual._playerRaceModel._armatureTransform.localScale = new Vector3(1f, 2f, 1f);
        Host.Run(.5f);
        Assert.Equal(1.6f, Height(player), 3);
        Assert.Equal(5.75f, Distance(), 3);
        // CameraReset applies the doubled height at once; the Run that follows checks that it
        // holds over frames.
        ModlistApi.SetProportionalCamera("x", true); CameraFunction._current.CameraReset();
        Assert.Equal(3.2f, Height(player), 3);
        Host.Run(.5f);
        Assert.Equal(3.2f, Height(player), 3);
        Assert.Equal(11.5f, Distance(), 3);
        // Looking up, the ground (4 at size 1) and then the 2.75 floor decide the distance.
        CameraFunction._current.transform.rotation = LookingUp(.25f); Host.Run(.5f);
        // Both expected distances are size-1 figures doubled by the Y scale of 2: 4 becomes 8, and
        // 2.75 becomes 5.5.
        Assert.Equal(8f, Distance(), 3);
        CameraFunction._current.transform.rotation = LookingUp(.5f); Host.Run(.5f);
        Assert.Equal(5.5f, Distance(), 3);
        CameraFunction._current.transform.rotation = Quaternion.identity;
        ModlistApi.SetProportionalCamera("x", false); Host.Run(.5f);
        Assert.Equal(1.6f, Height(player), 3);
        Assert.Equal(5.75f, Distance(), 3);
        ModlistApi.SetProportionalCamera("x", true);
        CameraFunction._current._CameraFollowObj = new GameObject("Something else").transform; Host.Run(.5f);
        // The new object sits at the origin, so an absolute camera height of 1.6 shows that
        // nothing is scaled once the player is no longer followed.
        Assert.Equal(1.6f, CameraFunction._current.transform.position.y, 3);
        Assert.Equal(5.75f, Distance(), 3);
    }

    [Fact]
    public void BodySizeFallsBackToOneForBadScalesAndOverrideMode() {
        var player = World.Load();
        var rig = player._pVisual._playerRaceModel._armatureTransform;
        var camera = CameraFunction._current;
        rig.localScale = new Vector3(1f, 2f, 1f);
        Assert.Equal(2f, ModlistApi.LocalCameraBodySize(camera));
        rig.localScale = new Vector3(1f, .5f, 1f);
        Assert.Equal(.5f, ModlistApi.LocalCameraBodySize(camera));
        rig.localScale = Vector3.zero;
        Assert.Equal(1f, ModlistApi.LocalCameraBodySize(camera));
        rig.localScale = new Vector3(1f, float.NaN, 1f);
        Assert.Equal(1f, ModlistApi.LocalCameraBodySize(camera));
        rig.localScale = new Vector3(1f, 2f, 1f);
        camera._initCameraOverride = true;
        Assert.Equal(1f, ModlistApi.LocalCameraBodySize(camera));
    }
}
