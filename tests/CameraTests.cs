using System;
using System.IO;
using Tordaria.Modlist;
using UnityEngine;
using Xunit;

namespace Modlist.Tests;

public class CameraTests {
    static float Height(Player player) => CameraFunction._current.transform.position.y - player.transform.position.y;
    static float Distance() => -CameraCollision._current.transform.localPosition.z;

    [Fact]
    public void ProportionalCameraScalesFollowHeightAndZoomByTheArmatureScale() {
        var log = new StringWriter();
        Console.SetOut(log);
        Player player;
        try { player = World.Load(); } finally { Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }); }
        Assert.DoesNotContain("Proportional camera unavailable", log.ToString());
        player._pVisual._playerRaceModel._armatureTransform.localScale = new Vector3(1f, 2f, 1f);
        Host.Run(.5f);
        Assert.Equal(1.6f, Height(player), 3);
        Assert.Equal(5.75f, Distance(), 3);
        ModlistApi.SetProportionalCamera("x", true); Host.Run(.5f);
        Assert.Equal(3.2f, Height(player), 3);
        Assert.Equal(11.5f, Distance(), 3);
        ModlistApi.SetProportionalCamera("x", false); Host.Run(.5f);
        Assert.Equal(1.6f, Height(player), 3);
        Assert.Equal(5.75f, Distance(), 3);
        ModlistApi.SetProportionalCamera("x", true);
        CameraFunction._current._CameraFollowObj = new GameObject("Something else").transform; Host.Run(.5f);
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
        rig.localScale = Vector3.zero;
        Assert.Equal(1f, ModlistApi.LocalCameraBodySize(camera));
        rig.localScale = new Vector3(1f, float.NaN, 1f);
        Assert.Equal(1f, ModlistApi.LocalCameraBodySize(camera));
        rig.localScale = new Vector3(1f, 2f, 1f);
        camera._initCameraOverride = true;
        Assert.Equal(1f, ModlistApi.LocalCameraBodySize(camera));
    }
}
