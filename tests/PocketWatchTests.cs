/*
 * Checks a pocket watch: its hands show local time, and the A/X and B/Y buttons open and close the
 * lid with sounds. A ticking loop runs only while the lid is open, and a vertical touchpad swipe
 * opens the lid only when long enough.
 */
using System;
using UnityEngine;
using Xunit;

public class PocketWatchTests : SceneTest
{
    private static bool Points(Transform hand, float degrees)
    {
        // Compares where the hand's forward axis points, not Euler angles, so 390° and 30° match,
        // within 0.01°.
        return Vector3.Angle(hand.localRotation * Vector3.forward, Quaternion.Euler(-degrees, 0f, 0f) * Vector3.forward) < 0.01f;
    }

    [Fact]
    public void HandsShowTheLocalTime()
    {
        DateTime before = DateTime.Now;
        Run("tick");
        DateTime after = DateTime.Now;
        Transform seconds = Scene.Find("watch/SecondHand").transform;
        Transform hours = Scene.Find("watch/HourHand").transform;
        Transform minutes = Scene.Find("watch/MinuteHand").transform;
        bool shown = false;
        // Both instants are tried because the second may roll over during the tick; at 3:20:15 the
        // hands should sit at 90°, 121.5° and 100°.
        foreach (DateTime t in new[] { before, after })
        {
            shown |= Points(seconds, t.Second * 6f) && Points(minutes, t.Minute * 6f + t.Second * 0.1f) && Points(hours, t.Hour * 30f + t.Minute * 0.5f);
        }
        Assert.True(shown);
    }

    [Fact]
    public void ButtonsOpenAndCloseTheLidWithTicksWhileOpen()
    {
        Run("streamlined left on", "grab left watch", "tick", "input left AXButtonPressed true", "tick");
        string printed = Printed();
        Assert.Contains("[LidAudio] plays watch open", printed);
        Assert.Contains("[TickAudio] plays tick", printed);
        Run("input left AXButtonPressed false", "tick 60");
        Assert.Equal(90f, AngleX("watch/Lid"), 0);
        Assert.Contains("[TickAudio] plays tick", Printed());
        Run("input left BYButtonPressed true", "tick");
        printed = Printed();
        Assert.Contains("[LidAudio] plays watch close", printed);
        Assert.Contains("[TickAudio] stops", printed);
        Run("tick 60");
        Assert.Equal(0f, AngleX("watch/Lid"), 0);
        Assert.DoesNotContain("tick", Printed());
    }

    [Fact]
    public void VerticalSwipeOverHalfTogglesTheLid()
    {
        // A swipe from -0.25 to 0.25 does nothing, while -0.3 to 0.3 opens the lid.
        Run("grab left watch", "input left TouchpadTouched true", "input left TouchpadAxes 0 -0.25", "tick", "input left TouchpadAxes 0 0.25", "tick", "input left TouchpadTouched false", "tick");
        Assert.DoesNotContain("watch open", Printed());
        Run("input left TouchpadTouched true", "input left TouchpadAxes 0 -0.3", "tick", "input left TouchpadAxes 0 0.3", "tick", "input left TouchpadTouched false", "tick");
        Assert.Contains("watch open", Printed());
    }
}
