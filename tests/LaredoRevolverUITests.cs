/*
 * Checks the laredo revolver UI against chamber strings, one letter per chamber: F loaded, E empty
 * and S spent, which counts as not loaded. It covers the ammo, maximum, type and fire-mode texts,
 * the lerped counter and its static helpers, and the pip, low-ammo and counter meshes. It also
 * covers the meshes hidden on an empty gun and the warning sounds and blink. The low-ammo mesh
 * already shows at 2 of 6, while the warning sound waits for 1 unless its threshold is raised.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LaredoRevolverUITests : SceneTest
{
    private string Text(string path)
    {
        return Get<Text>("laredo/" + path).text;
    }

    private string Material(string path)
    {
        return Get<MeshRenderer>("laredo/" + path).sharedMaterial.name;
    }

    [Fact]
    public void TextsShowRoundsMaximumTypeAndFireMode()
    {
        Run("tick");
        Assert.Equal("6", Text("AmmoText"));
        Assert.Equal("6", Text("MaxAmmoText"));
        Assert.Equal("45 Colt FMJ", Text("AmmoTypeText"));
        Assert.Equal("Single", Text("FireModeText"));
        Assert.Equal("Single", Get<Image>("laredo/FireModeImage").sprite.name);
        // With a minimum length of 2, three loaded rounds read "03".
        Run("set laredo IsDoubleActionTrigger true", "set laredo AddMinCharLength true", "set laredo MinCharLength 2", "chambers laredo FFFEEE", "tick");
        Assert.Equal("DoubleAction", Text("FireModeText"));
        Assert.Equal("03", Text("AmmoText"));
    }

    [Fact]
    public void CounterTicksUpAndDownWhenLerping()
    {
        Run("set laredo enableDispLerp true", "set laredo DispLerpAmt 0.2");
        string shown = "";
        // Each tick moves a fifth of the remaining gap, rounded on toward the target, so from 0 to
        // 6 the counter reads 2 (0 + 1.2), 3 (2 + 0.8), 4, 5, 6, 6.
        for (int i = 0; i < 6; i++)
        {
            Run("tick");
            shown += Text("AmmoText");
        }
        Assert.Equal("234566", shown);
        Assert.Equal("6", Text("MaxAmmoText"));
        // From 6 toward 5 the step is 5.8, rounded on to 5; after ten ticks at zero, one loaded
        // round reads 1.
        Run("chambers laredo FFFFFE", "tick");
        Assert.Equal("5", Text("AmmoText"));
        Run("chambers laredo EEEEEE", "tick 10", "chambers laredo FEEEEE", "tick");
        Assert.Equal("1", Text("AmmoText"));
    }

    [Fact]
    public void WithoutARevolverItShowsZeroOfSix()
    {
        Run("set laredo Chambers none", "tick");
        Assert.Equal("0", Text("AmmoText"));
        Assert.Equal("6", Text("MaxAmmoText"));
        Assert.Equal("", Text("AmmoTypeText"));
    }

    [Fact]
    public void CounterHelpersPadAndLerp()
    {
        int last = 0;
        // The padded call returns "05" and stores 5 in last, then the lerping call moves from that
        // 5 toward 0 and stops at 4; padding never cuts, so "123" stays whole at width 2.
        Assert.Equal("05", LaredoRevolverUI.CalculateAmmoCounterAmount(5, ref last, false, 0f, true, 2));
        Assert.Equal(5, last);
        Assert.Equal("4", LaredoRevolverUI.CalculateAmmoCounterAmount(0, ref last, true, 0.2f));
        Assert.Equal(4, last);
        Assert.Equal("123", LaredoRevolverUI.PadStringNumberToAmt("123", 2));
        Assert.Equal(3, LaredoRevolverUI.LerpInt(2, 6, 0.2f));
        Assert.Equal(1, LaredoRevolverUI.LerpInt(0, 1, 0.2f));
        Assert.Equal(2, LaredoRevolverUI.LerpInt(1, 2, 0.2f));
    }

    [Fact]
    public void PhysicalDisplaysFollowTheLoadedRounds()
    {
        Run("chambers laredo SFFEEE", "tick");
        Assert.Equal("ammo low", Material("LowAmmoMesh"));
        Assert.Equal("pip empty", Material("Pip0"));
        Assert.Equal("pip loaded", Material("Pip1"));
        Assert.Equal("pip empty", Material("Pip3"));
        Material counter = Get<MeshRenderer>("laredo/RoundsDisplay").sharedMaterial;
        // Without swapping, the counter gets its own material instance whose X texture offset is
        // 0.2 for two loaded rounds; with useMaterialSwapForRounds it gets the material named for
        // the count.
        Assert.Equal("rounds (Instance)", counter.name);
        Assert.Equal(0.2f, counter.GetTextureOffset("_MainTex").x, 4);
        Run("chambers laredo FFFFEE", "set laredo useMaterialSwapForRounds true", "tick");
        Assert.Equal("ammo normal", Material("LowAmmoMesh"));
        Assert.Equal("rounds 4", Material("RoundsDisplay"));
    }

    [Fact]
    public void EmptyGunHidesMeshesAndFlickersTheReloadMesh()
    {
        Run("chambers laredo EEEEEE", "tick");
        Assert.False(Scene.Find("laredo/CylinderMesh").activeSelf);
        Assert.False(Scene.Find("laredo/LoadingGateMesh").activeSelf);
        Assert.True(Scene.Find("laredo/ReloadMesh").activeSelf);
        // The reload mesh flickers: off 50 ticks after the empty tick, on again 51 ticks later.
        Run("tick 50");
        Assert.False(Scene.Find("laredo/ReloadMesh").activeSelf);
        Run("tick 51");
        Assert.True(Scene.Find("laredo/ReloadMesh").activeSelf);
        Run("chambers laredo FEEEEE", "tick");
        Assert.True(Scene.Find("laredo/CylinderMesh").activeSelf);
        Assert.False(Scene.Find("laredo/ReloadMesh").activeSelf);
    }

    [Fact]
    public void WarningsPlayBlinkAndResetWhenOff()
    {
        Run("set laredo enableLowAmmoWarning true", "set laredo enableLowAmmoBlink true", "chambers laredo FFEEEE", "tick");
        // Two of six rounds stays silent, one plays the low-ammo sound, and six ticks later the
        // blink has hidden the text; emptying the gun plays the depleted sound only once over 20
        // ticks.
        Assert.DoesNotContain("low ammo", Printed());
        Run("chambers laredo FEEEEE", "tick");
        Assert.Contains("[WarningAudio] plays low ammo", Printed());
        Run("tick 6");
        Assert.False(Get<Text>("laredo/AmmoText").enabled);
        Run("chambers laredo EEEEEE", "tick 20");
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(Printed(), "ammo depleted"));
        Run("set laredo enableLowAmmoWarning false", "tick");
        Assert.True(Get<Text>("laredo/AmmoText").enabled);
    }

    [Fact]
    public void LowAmmoEdgesAndBlinkStopAfterReload()
    {
        Run("set laredo enableLowAmmoWarning true", "set laredo enableLowAmmoBlink true", "chambers laredo EEEEEE", "tick", "chambers laredo FEEEEE", "tick");
        Assert.Contains("plays low ammo", Printed());
        Run("tick 6", "chambers laredo FFEEEE", "tick");
        Assert.True(Get<Text>("laredo/AmmoText").enabled);
        // 2 of 6 is 33.3 %, under a 33.4 threshold, so dropping from three rounds to two now
        // counts as low ammo; the Printed() call above emptied the output, so this match is new.
        Run("set laredo lowAmmoThresholdPercent 33.4", "chambers laredo FFFEEE", "tick", "chambers laredo FFEEEE", "tick");
        Assert.Contains("plays low ammo", Printed());
    }
}
