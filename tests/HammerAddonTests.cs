/*
 * Poses the laredo trigger, ticks once and reads the hammer's X angle. The hammer follows at three
 * times the pull, so 10° gives 30°. It falls to 0 when the pull strikes and stays down until the
 * trigger returns near rest.
 */
using Xunit;

public class HammerAddonTests : SceneTest
{
    private void Pull(float degrees)
    {
        Run("move laredo/Trigger 0 -0.03 0 " + degrees + " 0 0", "tick");
    }

    [Fact]
    public void HammerFollowsThePullStrikesAndWaitsForTheReset()
    {
        Pull(10f);
        Assert.Equal(30f, AngleX("laredo/Hammer"), 2);
        Pull(15f);
        Assert.Equal(0f, AngleX("laredo/Hammer"), 2);
        Pull(10f);
        Assert.Equal(0f, AngleX("laredo/Hammer"), 2);
        Pull(1f);
        Pull(10f);
        Assert.Equal(30f, AngleX("laredo/Hammer"), 2);
    }

    [Fact]
    public void StrikeAndResetThresholds()
    {
        Pull(14f);
        Assert.Equal(42f, AngleX("laredo/Hammer"), 2);
        // 14.5° strikes though 14° did not, and 2° is too little to reset.
        Pull(14.5f);
        Pull(2f);
        Pull(10f);
        Assert.Equal(0f, AngleX("laredo/Hammer"), 2);
    }

    [Fact]
    public void TriggerMayTurnTheOtherWay()
    {
        Run("set laredo TriggerPulled -15");
        Pull(-10f);
        Assert.Equal(30f, AngleX("laredo/Hammer"), 2);
    }

    [Fact]
    public void NothingMovesWithoutTrigger()
    {
        Run("set laredo Trigger none", "move laredo/Hammer 0 0.03 -0.04 20 0 0");
        Pull(10f);
        Assert.Equal(20f, AngleX("laredo/Hammer"), 2);
    }
}
