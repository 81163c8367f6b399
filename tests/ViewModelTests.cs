/*
 * Tests the wiring from slider models through InteractiveControlViewModel to BreathEffortHandler.
 * A known slider name sets its parameter and recomputes the profile, while an unknown name changes
 * nothing. In the host environment each new profile lands in breath\current.in as one
 * invariant-culture value per line, and outside it no file appears. After EndViewModel, slider
 * changes reach nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Plugin_ASLBreathEffort;
using Xunit;

// Every test here may write breath\current.in, so they stay in one class and never run at the same time.
public class ViewModelTests {
    private const string CurrentFile = "breath\\current.in";

    // Two dictionaries, as BreathEffort hands the Simple and Advanced models to the view model.
    private readonly Dictionary<string, RadialSliderProperties>[] _models = {
        Models("breathing_rate", "spont_insp_pressure"),
        Models("breathing_rate", "insp_rise", "unknown_name")
    };

    public ViewModelTests() {
        // The directory is created first, as the example host does before showing the plug-in.
        Directory.CreateDirectory("breath");
    }

    private static Dictionary<string, RadialSliderProperties> Models(params string[] keys) {
        return keys.ToDictionary(key => key, key => new RadialSliderProperties());
    }

    [Fact]
    public void SliderSetsItsParameterAndRecomputes() {
        InteractiveControlViewModel viewModel = new InteractiveControlViewModel(_models, true);

        // 60 / 20 = 3 s per breath, so 3 × 512 = 1536 samples.
        _models[0]["breathing_rate"].SliderValue = 20;
        Assert.Equal(20, viewModel.Effort.Rate);
        Assert.Equal(512 * 3, viewModel.Effort.PressureProfile.Count);

        List<BreathEffortHandler.Data> profile = viewModel.Effort.PressureProfile;
        _models[1]["unknown_name"].SliderValue = 50;
        // The same list object shows that no recompute happened.
        Assert.Same(profile, viewModel.Effort.PressureProfile);
        Assert.Equal(20, viewModel.Effort.Rate);
    }

    [Fact]
    public void HostSavesEachNewProfileInInvariantCulture() {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // French formatting uses a comma as the decimal separator, so the "." check below shows
        // Write ignores the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try {
            File.Delete(CurrentFile);
            InteractiveControlViewModel viewModel = new InteractiveControlViewModel(_models, true);
            _models[1]["insp_rise"].SliderValue = 40;

            IEnumerable<string> expected = viewModel.Effort.PressureProfile.Select(d => d.Pressure.ToString(CultureInfo.InvariantCulture));
            Assert.Equal(expected, File.ReadAllLines(CurrentFile));
            Assert.Contains(".", File.ReadAllText(CurrentFile));

            File.Delete(CurrentFile);
            // A direct Write call for a Rate notification must leave no file, while the slider
            // change above did write one.
            viewModel.Effort.Write(viewModel.Effort, new PropertyChangedEventArgs("Rate"));
            Assert.False(File.Exists(CurrentFile));
        } finally {
            // Restored in finally, so later tests run under the original culture even if an
            // assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void OutsideTheHostNothingIsWritten() {
        // File.Delete does not throw when the file is absent; deleting first keeps a file left by
        // another test from failing the check.
        File.Delete(CurrentFile);
        new InteractiveControlViewModel(_models, false);
        _models[0]["breathing_rate"].SliderValue = 20;
        Assert.False(File.Exists(CurrentFile));
    }

    [Fact]
    public void EndViewModelStopsRecomputing() {
        InteractiveControlViewModel viewModel = new InteractiveControlViewModel(_models, true);
        List<BreathEffortHandler.Data> profile = viewModel.Effort.PressureProfile;

        viewModel.EndViewModel(null, EventArgs.Empty);
        _models[0]["breathing_rate"].SliderValue = 20;
        Assert.Same(profile, viewModel.Effort.PressureProfile);
        // Rate stays at its default of 12 and the profile is the same object, so neither
        // UpdateData nor a recompute ran.
        Assert.Equal(12, viewModel.Effort.Rate);
    }
}
