/*
 * Exercises a revolver scene with a detachable barrel: the latch, taking the barrel off and
 * docking it back through its socket, and battery and reload rules. It also covers cocking by
 * touchpad, button and palm fan, firing, cylinder ejection and reload, and spinning. Drop
 * discharges, barrel respawn on a spare revolver and quickbelt layers come last. Commands set
 * fields, press inputs and tick frames. Printed() returns what was printed since its last call, so
 * a bare Printed() clears earlier output before a check.
 */
using System.Text.RegularExpressions;
using FistVR;
using UnityEngine;
using Xunit;

public class RevolverTests : SceneTest
{
    private ColtPatersonRevolver Revolver { get { return Get<ColtPatersonRevolver>("revolver"); } }
    private ColtPatersonBarrel Barrel { get { return Get<ColtPatersonBarrel>("barrel"); } }

    /// <summary>
    /// Holding the touchpad down for 15 ticks and letting go cocks the hammer fully and turns the
    /// cylinder one chamber.
    /// </summary>
    private void GrabAndCock()
    {
        Run("grab right revolver", "tick", "input right TouchpadAxes 0 -1", "input right TouchpadPressed true", "tick 15", "input right TouchpadPressed false", "tick");
    }

    /// <summary>
    /// Unlocks the latch, takes the barrel off and lets go, leaving it loose with the latch still
    /// open.
    /// </summary>
    private void LooseBarrel()
    {
        Run("tap left Latch", "tick", "grab left barrel", "release left");
    }

    /// <summary>
    /// One tick of angular speed about X, then rest: the flick that throws the cylinder out when
    /// the frame is open.
    /// </summary>
    private void Flick()
    {
        Run("input right VelAngularLocal 20 0 0", "tick", "input right VelAngularLocal 0 0 0", "tick");
    }

    [Fact]
    public void LatchTapTogglesEasesAndTellsTheRevolver()
    {
        Run("set revolver EnableDebugLogging true", "tap right Latch", "tick");
        // After one tick the latch has eased 7.2° of its 45° travel; ten more ticks finish it.
        Assert.Equal(7.2f, AngleX("revolver/Latch"), 2);
        Run("tick 10");
        Assert.Equal(45f, AngleX("revolver/Latch"), 2);
        Assert.Contains("sound latch open", Printed());
        Run("tap right Latch", "tick 10");
        Assert.Equal(0f, AngleX("revolver/Latch"), 2);
        string printed = Printed();
        Assert.Contains("sound latch close", printed);
        Assert.Contains("Latch changed. Locked: True", printed);
    }

    [Fact]
    public void BarrelComesOffIntoTheHandWithItsAttachments()
    {
        Run("tap left Latch", "tick", "grab left barrel");
        Suppressor suppressor = Get<Suppressor>("suppressor");
        Assert.False(Barrel.IsDocked);
        Assert.Null(Barrel.transform.parent);
        Assert.NotNull(Barrel.RootRigidbody);
        Assert.Same(Barrel, Get<FVRViveHand>("left").CurrentInteractable);
        // The suppressor moves with the barrel and is locked against being picked off it, and the
        // revolver's muzzle is set to 0.06 along local Z with no barrel.
        Assert.DoesNotContain(suppressor, Revolver.Attachments);
        Assert.Contains(suppressor, Barrel.Attachments);
        Assert.Null(Revolver.CurrentSuppressor);
        Assert.True(suppressor.IsPickUpLocked);
        Assert.Equal(new Vector3(0f, 0f, 0.06f), Revolver.MuzzlePos.localPosition);
        Assert.Contains("sound barrel detach", Printed());
    }

    [Fact]
    public void LockedLatchRefusesTheBarrelGrab()
    {
        Run("grab left barrel");
        Assert.Contains("[left] cannot grab barrel", Printed());
        Assert.True(Barrel.IsDocked);
    }

    [Fact]
    public void LooseBarrelDocksFromTheSocketOnTheNextFixedStep()
    {
        LooseBarrel();
        // Waiting 25 ticks after the exit passes the undock delay; the dock itself waits for the
        // next tick, and Printed() before it drops the detach output.
        Run("exit barrel Socket", "tick 25", "enter barrel Socket");
        Printed();
        Run("tick");
        Assert.True(Barrel.IsDocked);
        Assert.Same(Scene.Find("revolver/BarrelMount").transform, Barrel.transform.parent);
        Assert.Contains(Get<Suppressor>("suppressor"), Revolver.Attachments);
        Assert.True(Vector3.Distance(Barrel.MuzzlePoint.position, Revolver.MuzzlePos.position) < 1e-5f);
        string printed = Printed();
        Assert.Contains("sound barrel dock", printed);
        Assert.Contains("sound socket dock", printed);
    }

    [Fact]
    public void DockNeedsDistanceAndAlignmentUnlessTheCheckIsOff()
    {
        LooseBarrel();
        // At Z 0.6 the barrel is too far; at 0.45 a 60° yaw is out of line but 30° is close
        // enough, and IgnoreAlignmentCheck lets the 60° case dock.
        Run("exit barrel Socket", "tick 25", "move barrel 0.2 1.01 0.6", "enter barrel Socket", "tick");
        Assert.False(Barrel.IsDocked);
        Run("move barrel 0.2 1.01 0.45 0 60 0", "tick");
        Assert.False(Barrel.IsDocked);
        Run("move barrel 0.2 1.01 0.45 0 30 0", "tick");
        Assert.True(Barrel.IsDocked);
        Run("grab left barrel", "release left", "exit barrel Socket", "tick 25", "move barrel 0.2 1.01 0.45 0 60 0", "set Socket IgnoreAlignmentCheck true", "enter barrel Socket", "tick");
        Assert.True(Barrel.IsDocked);
    }

    [Fact]
    public void DockWaitsForTheUndockDelayAndTheTriggerExit()
    {
        LooseBarrel();
        // 20 ticks after the exit is still inside the undock delay, while 25 is past it.
        Run("exit barrel Socket", "enter barrel Socket", "tick 20");
        Assert.False(Barrel.IsDocked);
        Run("tick 5");
        Assert.True(Barrel.IsDocked);

        // Grabbing the docked barrel and releasing it in place gives no exit, so even 25 ticks
        // later the enter does not dock it.
        Run("grab left barrel", "release left", "tick 25", "enter barrel Socket", "tick");
        Assert.False(Barrel.IsDocked);
        // Moving past ExitResetDistance ends the wait as a missed exit would.
        Run("move barrel 0.2 1.01 0.58", "tick");
        Assert.False(Barrel.IsDocked);
        Run("move barrel 0.2 1.01 0.45", "tick");
        Assert.True(Barrel.IsDocked);
    }

    [Fact]
    public void LockedLatchRefusesTheDock()
    {
        LooseBarrel();
        // LooseBarrel left the latch open; this tap locks it again.
        Run("tap left Latch", "exit barrel Socket", "tick 25", "enter barrel Socket", "tick");
        Assert.False(Barrel.IsDocked);
    }

    [Fact]
    public void BatteryAndReloadFollowBarrelAndLatch()
    {
        Assert.True(Revolver.IsInBattery());
        Assert.False(Revolver.CanReloadCylinder());
        Run("tap left Latch");
        Assert.False(Revolver.IsInBattery());
        Assert.True(Revolver.CanReloadCylinder());
        // Closing the latch with the barrel in the left hand still leaves the gun out of battery
        // and open to reload.
        Run("grab left barrel", "tap right Latch");
        Assert.False(Revolver.IsInBattery());
        Assert.True(Revolver.CanReloadCylinder());
    }

    [Fact]
    public void TouchpadDownCocksTheHammerAndTurnsTheCylinder()
    {
        GrabAndCock();
        // Full cock puts the hammer at -75° and the trigger at -35°, and the clockwise turn moves
        // chamber 0 to 1.
        Assert.Equal(-75f, AngleX("revolver/Hammer"), 2);
        Assert.Equal(-35f, AngleX("revolver/Trigger"), 2);
        Assert.Equal(1, Revolver.CurChamber);
        Assert.Contains("sound Prefire", Printed());
    }

    [Fact]
    public void AXButtonAndPalmFanCockToo()
    {
        Run("grab right revolver", "tick", "streamlined right on", "input right AXButtonPressed true", "tick 15");
        Assert.Equal(-75f, AngleX("revolver/Hammer"), 2);
        Assert.Equal(1, Revolver.CurChamber);
        Run("input right TriggerFloat 1", "tick", "input right TriggerFloat 0", "streamlined right off");
        // The shot above leaves the hammer down; the left hand at (0.2, 1.05, 0.35) moving at 2
        // along Z fans it back to full cock and turns to chamber 2.
        Run("move left 0.2 1.05 0.35", "input left VelLinearWorld 0 0 2", "tick 10");
        Assert.Equal(-75f, AngleX("revolver/Hammer"), 2);
        Assert.Equal(2, Revolver.CurChamber);
    }

    [Fact]
    public void CylinderTurnsBackWhenNotClockwise()
    {
        Run("set revolver IsCylinderRotClockwise false");
        GrabAndCock();
        // Counter-clockwise, chamber 0 wraps back to 4 of the five.
        Assert.Equal(4, Revolver.CurChamber);
    }

    [Fact]
    public void OutOfBatteryTheHammerDoesNotCock()
    {
        Run("tap left Latch");
        GrabAndCock();
        Assert.Equal(0f, AngleX("revolver/Hammer"), 2);
        Assert.Equal(0, Revolver.CurChamber);
        Assert.DoesNotContain("Prefire", Printed());
    }

    [Fact]
    public void TouchpadLeftHalfCocksAndHoldingItEasesDown()
    {
        Run("grab right revolver", "tick", "input right TouchpadAxes -1 0", "input right TouchpadPressed true", "tick");
        // The left half of the touchpad gives half cock at -35° at once; after about 20 held ticks
        // the hammer eases down, and it lands with HammerHit at pitch 0.6.
        Assert.Equal(-35f, AngleX("revolver/Hammer"), 2);
        Run("tick 19");
        Assert.Equal(-35f, AngleX("revolver/Hammer"), 2);
        Assert.Equal(-35f, AngleX("revolver/Trigger"), 2);
        Run("tick 3");
        Assert.Contains("sound TriggerReset", Printed());
        Assert.True(AngleX("revolver/Hammer") > -35f);
        Run("tick 20");
        Assert.Equal(0f, AngleX("revolver/Hammer"), 2);
        Assert.Equal(0f, AngleX("revolver/Trigger"), 2);
        Assert.Contains("sound HammerHit (pitch 0.6)", Printed());
    }

    [Fact]
    public void ShortHoldKeepsTheHalfCock()
    {
        // Let go after 15 ticks, short of that hold, the hammer stays at half cock.
        Run("grab right revolver", "tick", "input right TouchpadAxes -1 0", "input right TouchpadPressed true", "tick 15", "input right TouchpadPressed false", "tick 30");
        Assert.Equal(-35f, AngleX("revolver/Hammer"), 2);
    }

    [Fact]
    public void TriggerFiresTheChamberUnderTheHammer()
    {
        GrabAndCock();
        Printed();
        Run("input right TriggerFloat 1", "tick");
        string printed = Printed();
        Assert.Contains("[CapSparks] emits 15 particles", printed);
        // The shot leaves from the muzzle with the suppressor counted, and chamber 1 turns spent
        // on the proxy cylinder; the hammer is down by the next tick.
        Assert.Contains("[revolver] shot fired from (0.2, 1.01, 0.65) toward (0, 0, 1), suppressed: True", printed);
        Assert.Contains("[revolver] recoil", printed);
        Assert.Contains("[revolver] gunshot FMJ", printed);
        Assert.False(Revolver.Chambers[1].IsFull);
        Assert.True(Scene.Find("revolver/ProxyCylinder/Chamber1/Spent").activeSelf);
        Assert.False(Scene.Find("revolver/ProxyCylinder/Chamber1/Unspent").activeSelf);
        Run("tick");
        Assert.Equal(0f, AngleX("revolver/Hammer"), 2);
    }

    [Fact]
    public void InfiniteAmmoKeepsTheRound()
    {
        Run("set GM IsAmmoInfinite true");
        GrabAndCock();
        Run("input right TriggerFloat 1", "tick");
        Assert.Contains("shot fired", Printed());
        // With IsAmmoInfinite set on GM, the fired chamber stays full and unspent.
        Assert.True(Revolver.Chambers[1].IsFull);
        Assert.False(Revolver.Chambers[1].IsSpent);
        Assert.True(Scene.Find("revolver/ProxyCylinder/Chamber1/Unspent").activeSelf);
    }

    [Fact]
    public void NoShotWithoutLettingGoEmptyChamberOrBarrel()
    {
        // A trigger already held while cocking does not fire; it must be let go first.
        Run("input right TriggerFloat 1");
        GrabAndCock();
        Assert.DoesNotContain("shot fired", Printed());
        Assert.Equal(-75f, AngleX("revolver/Hammer"), 2);

        Scene.Run("release right");
        // With only chamber 0 loaded, cocking brings empty chamber 1 under the hammer, so it falls
        // without a shot; with the barrel off, the trigger does not drop the hammer at all.
        Run("chambers revolver FEEEE", "input right TriggerFloat 0");
        GrabAndCock();
        Run("input right TriggerFloat 1", "tick");
        string printed = Printed();
        Assert.Contains("sound HammerHit", printed);
        Assert.DoesNotContain("shot fired", printed);

        Run("input right TriggerFloat 0", "chambers revolver FFFFF");
        GrabAndCock();
        LooseBarrel();
        Printed();
        Run("input right TriggerFloat 1", "tick");
        Assert.DoesNotContain("HammerHit", Printed());
    }

    [Fact]
    public void CylinderSwapEjectsShowsFiredCapsAndLoadsAFreshOne()
    {
        Run("tick");
        Assert.False(Scene.Find("revolver/ReloadWell").activeSelf);
        GrabAndCock();
        // With the latch open the reload well and eject trigger show, so the flick can throw the
        // cylinder out.
        Run("input right TriggerFloat 1", "tick", "input right TriggerFloat 0", "tick", "tap left Latch", "tick");
        Assert.True(Scene.Find("revolver/ReloadWell").activeSelf);
        Assert.True(Scene.Find("revolver/EjectTrigger").activeSelf);
        Printed();
        Flick();
        // The ejected cylinder becomes a Speedloader named in the output: its chamber 1 shows the
        // fired cap, chamber 2 the unspent one, and it leaves at 0.5 along X.
        string ejected = Regex.Match(Printed(), @"\[revolver\] ejects (\S+)").Groups[1].Value;
        Assert.False(Revolver.CylinderLoaded);
        Speedloader loader = Get<Speedloader>(ejected);
        Assert.True(loader.Chambers[1].ShowOnSpent.activeSelf);
        Assert.False(loader.Chambers[1].ShowOnUnspent.activeSelf);
        Assert.True(loader.Chambers[2].ShowOnUnspent.activeSelf);
        Assert.Equal(new Vector3(0.5f, 0f, 0f), loader.RootRigidbody.velocity);

        // Entering the cylinder into the open reload well loads it, with chamber 1 full and
        // unspent again.
        Run("enter cylinder ReloadWell", "tick");
        Assert.True(Revolver.CylinderLoaded);
        Assert.True(Revolver.Chambers[1].IsFull);
        Assert.True(Scene.Find("revolver/ProxyCylinder/Chamber1/Unspent").activeSelf);
        Assert.False(Scene.Find("revolver/ProxyCylinder/Chamber1/Spent").activeSelf);
    }

    [Fact]
    public void ClosedFrameRefusesTheCylinder()
    {
        Run("grab right revolver", "tap left Latch", "tick");
        Flick();
        // Closing the latch after the eject hides the reload well, so the cylinder is refused.
        Run("tap left Latch", "tick", "enter cylinder ReloadWell", "tick");
        Assert.False(Revolver.CylinderLoaded);
        Assert.False(Scene.Find("revolver/ReloadWell").activeSelf);
    }

    [Fact]
    public void TouchpadUpSpinsTheGunAndATossKeepsTheSpin()
    {
        // Touchpad up while the hand moves up at 3 spins the gun on PoseSpinHolder, hides the
        // controller model and buzzes; releasing keeps the spin as angular velocity about X.
        Run("grab right revolver", "tick", "input right TouchpadAxes 0 1", "input right TouchpadPressed true", "input right VelLinearWorld 0 3 0", "tick 30");
        Assert.NotEqual(0f, AngleX("revolver/PoseSpinHolder"));
        Assert.False(Scene.Find("right/Controller").activeSelf);
        string printed = Printed();
        Assert.Contains("sound revolver spin", printed);
        Assert.Contains("[right] buzz", printed);
        Run("release right");
        Assert.True(Revolver.RootRigidbody.angularVelocity.x > 0f);
        Assert.True(Scene.Find("right/Controller").activeSelf);
    }

    [Fact]
    public void HeldTriggerSpinsWithTheHammerDown()
    {
        // With the trigger held, no spin shows after 20 ticks, but it does by 30.
        Run("grab right revolver", "tick", "input right TriggerFloat 1", "input right VelLinearWorld 0 3 0", "tick 20");
        Assert.Equal(0f, AngleX("revolver/PoseSpinHolder"), 2);
        Run("tick 10");
        Assert.NotEqual(0f, AngleX("revolver/PoseSpinHolder"));
    }

    [Fact]
    public void CanSpinOffKeepsTheGunStill()
    {
        Run("set revolver CanSpin false", "grab right revolver", "input right TouchpadAxes 0 1", "input right TouchpadPressed true", "input right VelLinearWorld 0 3 0", "tick 30");
        Assert.Equal(0f, AngleX("revolver/PoseSpinHolder"), 2);
        Assert.True(Scene.Find("right/Controller").activeSelf);
    }

    [Fact]
    public void HardDropFiresOnceInThreeSeconds()
    {
        // A drop hit of 3 fires chamber 0; with the chambers refilled, another hit 100 ticks later
        // is refused, and one 50 ticks after that fires.
        Run("tick", "hit revolver 3");
        Assert.Contains("shot fired", Printed());
        Assert.False(Revolver.Chambers[0].IsFull);
        Run("chambers revolver FFFFF", "tick 100", "hit revolver 3");
        Assert.DoesNotContain("shot fired", Printed());
        Run("tick 50", "hit revolver 3");
        Assert.Contains("shot fired", Printed());
    }

    [Fact]
    public void DropDischargeBlockers()
    {
        // Each hit is blocked in turn: the transfer-bar safety, a weaker hit of 2, a hit of 3
        // marked ball, the open latch, and a half-cocked hammer.
        Run("set revolver HasTransferBarSafety true", "tick", "hit revolver 3");
        Run("set revolver HasTransferBarSafety false", "hit revolver 2", "hit revolver 3 ball");
        Run("tap left Latch", "hit revolver 3", "tap left Latch");
        Run("grab right revolver", "input right TouchpadAxes -1 0", "input right TouchpadPressed true", "tick", "release right", "hit revolver 3");
        Assert.DoesNotContain("HammerHit", Printed());
    }

    [Fact]
    public void SpareSpawnsAndDocksABarrelAtStart()
    {
        Run("tick");
        ColtPatersonRevolver spare = Get<ColtPatersonRevolver>("spare");
        // On the first tick the spare instantiates its barrel prefab and docks it directly under
        // its own transform; its attachment is found under that copy.
        Assert.Equal("BarrelPrefab(Clone)", spare.AttachedBarrel.name);
        Assert.True(spare.AttachedBarrel.IsDocked);
        Assert.Same(spare.transform, spare.AttachedBarrel.transform.parent);
        Assert.Same(spare.AttachedBarrel, spare.Attachments[0].GetComponentInParent<ColtPatersonBarrel>());
    }

    [Fact]
    public void NoRespawnWhenNotAllowed()
    {
        Run("set spare AllowBarrelRespawn false", "tick");
        Assert.Null(Get<ColtPatersonRevolver>("spare").AttachedBarrel);
    }

    [Fact]
    public void HolsteredBarrelCollidersGoToNoCol()
    {
        Run("belt revolver on");
        // On the quickbelt the barrel and suppressor go to layer 1 and return to 0 off it; belting
        // a held gun leaves them at 0, and grabbing from the belt clears the slot and restores 0.
        Assert.Equal(1, Scene.Find("barrel").layer);
        Assert.Equal(1, Scene.Find("suppressor").layer);
        Run("belt revolver off");
        Assert.Equal(0, Scene.Find("barrel").layer);
        Run("grab right revolver", "belt revolver on");
        Assert.Equal(0, Scene.Find("barrel").layer);
        Run("release right", "belt revolver on", "grab left revolver");
        Assert.Null(Revolver.QuickbeltSlot);
        Assert.Equal(0, Scene.Find("barrel").layer);
        Run("grab right revolver");
        // Grabbing with the right hand takes the gun from the left hand.
        Assert.Same(Get<FVRViveHand>("right"), Revolver.m_hand);
        Assert.True(Revolver.IsHeld);
    }
}
