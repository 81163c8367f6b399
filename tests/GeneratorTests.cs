/*
 * Checks the profiles BreathEffortHandler builds at its defaults: 2560 samples that start at 0 and
 * reach the inspiratory pressure of -5 where the rise ends. The sinusoidal generator and both
 * exponential ones are covered, as are a rate of zero and phases that overrun the breath.
 */
using System.Collections.Generic;
using Plugin_ASLBreathEffort;
using Xunit;

public class GeneratorTests {
    // At the defaults (12 per minute, 5 s at 512 Hz) the rise of 26 % ends at sample 665.
    private const int EndOfRise = 665;

    [Fact]
    public void SinusoidalAtTheDefaults() {
        BreathEffortHandler effort = new BreathEffortHandler();
        effort.ComputeEffort();

        List<BreathEffortHandler.Data> profile = effort.PressureProfile;
        // 12 breaths per minute gives 5 s per breath, and 5 × 512 = 2560 samples.
        Assert.Equal(2560, profile.Count);
        Assert.Equal(0, profile[0].Pressure);
        Assert.Equal(-5, profile[EndOfRise].Pressure, 0.001);
        Assert.Equal(0, profile[2559].Pressure);
    }

    [Fact]
    public void RateZeroGivesAPausedProfile() {
        // No ComputeEffort call here: the initializer alone must leave a full profile of 2560
        // samples.
        BreathEffortHandler effort = new BreathEffortHandler { Rate = 0 };

        Assert.Equal(2560, effort.PressureProfile.Count);
        Assert.All(effort.PressureProfile, d => Assert.Equal(0, d.Pressure));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExponentialGeneratorsReachInspPressureAtTheEndOfTheRise(bool secondOrder) {
        BreathEffortHandler effort = new BreathEffortHandler();
        if (secondOrder)
            effort.SecondOrderEffort();
        else
            effort.FirstOrderEffort();

        List<BreathEffortHandler.Data> profile = effort.PressureProfile;
        Assert.Equal(2560, profile.Count);
        Assert.Equal(0, profile[0].Pressure, 1e-9);
        Assert.Equal(-5, profile[EndOfRise].Pressure, 0.01);
    }

    [Fact]
    public void PhasesOverAHundredPercentKeepOneSamplePerTimeStep() {
        BreathEffortHandler effort = new BreathEffortHandler { InspRise = 80, InspHold = 80, ExpRise = 50 };

        List<BreathEffortHandler.Data> profile = effort.PressureProfile;
        Assert.Equal(2560, profile.Count);
        // The phases add up to 80 + 80 + 50 = 210 % of the breath, yet sample t must still sit at
        // t / 512 s, for example sample 512 at 1 s.
        for (int t = 0; t < profile.Count; t++)
            Assert.Equal(t / 512.0, profile[t].Time);
    }
}
