/*
 * Drives a scripted scene through text commands to check a ball's impact sounds, sonic events,
 * spiral throws and hand slaps. Each test queues commands with Run and reads the accumulated
 * output with Printed, which the tests treat as draining, so an empty string means nothing was
 * printed since the last read. Ball reads the scene's "ball" rigidbody for physics assertions.
 */
using UnityEngine;
using Xunit;

public class SportsBallTests : SceneTest
{
    private Rigidbody Ball { get { return Get<Rigidbody>("ball"); } }

    public SportsBallTests()
    {
        // Advances one tick and discards setup output so each test starts with an empty log.
        Run("tick");
        Printed();
    }

    [Fact]
    public void HitPlaysTheImpactAndRaisesASonicEvent()
    {
        Run("hit ball 4");
        Assert.Contains("sound ball impact", Printed());
        Run("set ball CausesSonicEventOnSoundPlay true", "tick 5", "hit ball 4");
        // Five ticks first let the impact cooldown lapse, so this hit is allowed to sound.
        Assert.Contains("sonic event: loudness 5, range 5", Printed());
        Run("tick 5", "hit ball 4 floor");
        // Against the floor the loudness is 7.5, which is 1.5 times the 5 of a plain hit.
        Assert.Contains("sonic event: loudness 7.5", Printed());
        // A 0.3 hit is too soft to print anything.
        Run("tick 5", "hit ball 0.3");
        Assert.Equal("", Printed());
    }

    [Fact]
    public void CooldownAndOneSoundAFrame()
    {
        // The second hit comes one tick later, inside the cooldown, so only one impact is printed.
        Run("hit ball 4", "tick", "hit ball 4");
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(Printed(), "ball impact"));
        Run("tick 3", "hit ball 4");
        Assert.Contains("ball impact", Printed());
        // Even with no cooldown, two hits in the same frame still give a single impact.
        Run("set ball AudioCooldown 0", "tick 5", "hit ball 4", "hit ball 4");
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(Printed(), "ball impact"));
    }

    [Fact]
    public void DistanceRigidbodySwitchesAndIgnoreList()
    {
        Run("move ball 0 1 30", "hit ball 4");
        Run("move ball 0 1 1", "set ball SoundOnNonRb false", "hit ball 4");
        Assert.Equal("", Printed());
        Run("hit ball 4 revolver");
        Assert.Contains("ball impact", Printed());
        Run("tick 5", "set ball SoundOnRB false", "hit ball 4 revolver", "set ball SoundOnRB true");
        // Both the disabled-rigidbody hit and the ignored revolver hit must stay silent.
        Run("set ball IgnoreRBs revolver", "hit ball 4 revolver");
        Assert.Equal("", Printed());
    }

    [Fact]
    public void SpiralThrowSpinsAndSteersTheNose()
    {
        Run("set ball EnableSpiralThrow true", "move ball 0 1 1 0 30 0", "grab right ball", "tick", "input right VelLinearWorld 0 0 10", "release right", "tick");
        Vector3 spin = Ball.angularVelocity;
        // With the ball yawed 30 degrees and released at 10, roll spin is 35·cos(30°) ≈ 30.31 and
        // yaw is −30·Deg2Rad·10 ≈ −5.236.
        Assert.Equal(35f * (float)System.Math.Cos(System.Math.PI / 6), spin.z, 2);
        Assert.Equal(-30f * Mathf.Deg2Rad * 10f, spin.y, 2);
        // A hit inside the grace time keeps the spiral; one after it ends it.
        Run("hit ball 4", "set ball angularVelocity 0 0 0", "tick");
        Assert.NotEqual(0f, Ball.angularVelocity.y);
        Run("tick 5", "hit ball 4", "set ball angularVelocity 0 0 0", "tick");
        Assert.Equal(Vector3.zero, Ball.angularVelocity);
    }

    [Fact]
    public void SpiralStopsWhenSlowAndNeedsASpeedyRelease()
    {
        Run("set ball EnableSpiralThrow true", "move ball 0 1 1 0 30 0", "grab right ball", "tick", "input right VelLinearWorld 0 0 3", "release right", "tick");
        Assert.Equal(Vector3.zero, Ball.angularVelocity);
        // Slowing the ball to 1 after a fast release ends the spiral.
        Run("grab right ball", "tick", "input right VelLinearWorld 0 0 10", "release right", "tick", "set ball velocity 0 0 1", "set ball angularVelocity 0 0 0", "tick");
        Assert.Equal(Vector3.zero, Ball.angularVelocity);
    }

    [Fact]
    public void FastEmptyHandSlapsTheBallAway()
    {
        Run("input left VelLinearWorld 0 0 4", "enter ball left");
        // A hand at speed 4 sends the ball to 7.4; at 20 it reaches 18.
        Assert.Equal(7.4f, Ball.velocity.z, 3);
        string printed = Printed();
        Assert.Contains("[left] buzz", printed);
        Assert.Contains("ball impact", printed);
        Run("set ball velocity 0 0 0", "input left VelLinearWorld 0 0 20", "tick 10", "stay ball left");
        Assert.Equal(18f, Ball.velocity.z, 3);
    }

    [Fact]
    public void BusyGrabbingOrJustReleasingHandsDoNotSlap()
    {
        Run("grab right cylinder", "input right VelLinearWorld 0 0 4", "enter ball right");
        Run("input left IsGrabbing true", "input left VelLinearWorld 0 0 4", "enter ball left", "input left IsGrabbing false", "input left VelLinearWorld 0 0 0");
        // A hand that has just released the ball does not slap it until ten ticks pass.
        Run("grab left ball", "tick", "release left", "tick", "input left VelLinearWorld 0 0 4", "enter ball left");
        Assert.Equal(Vector3.zero, Ball.velocity);
        Run("tick 10", "enter ball left");
        Assert.Equal(7.4f, Ball.velocity.z, 3);
    }
}
