/*
 * Covers the tone generator, sound effects, the hot key and exit. The tests read back audio from
 * the App's sound file, watch EndedSounds for effects the mixer finished, call WndProc directly
 * with a hot-key message, and dispose the App to check what closing saves and stops.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

/// <summary>The tone generator, the sound effects, the global hot key and exit (JOBS 9, 10, 17, 18).</summary>
public class SoundTests
{
    [Fact]
    public void ToneGenerator_PlaysTheNoteAtTheSliderGain_UntilStopped()
    {
        using var app = new App();
        app.Press(Keys.F7);
        var play = app.Field<Button>("btnPlayTone");
        play.PerformClick();
        App.Pump(400);
        var tone = App.Tail(app.Played(0), 8192);
        // The default tone is A4 at 440 Hz with a peak just under 0.1 at the initial slider
        // position.
        Assert.InRange(App.Peak(tone), 438, 442);
        Assert.InRange(App.Level(tone), 0.095f, 0.1001f);

        var volume = app.Field<TrackBar>("trackBarVolume");
        volume.Value = 30;
        // Setting Value does not raise Scroll, so OnScroll is invoked as a drag would to apply the
        // 30 % gain.
        typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(volume, new object[] { EventArgs.Empty });
        app.Field<ComboBox>("cboWaveType").SelectedIndex = 1;
        long mark = app.SoundMark;
        App.Pump(300);
        var square = App.Tail(app.Played(mark), 4096);
        Assert.Equal("音量: 30%", app.Field<Label>("lblVolume").Text);
        // A square wave at gain 0.3 sits at ±0.3 for almost every sample. The 5 % margin allows
        // for transition samples.
        Assert.True(square.Count(x => Math.Abs(Math.Abs(x) - 0.3f) < 0.001f) > square.Length * 0.95);

        play.PerformClick();
        Assert.Equal("播放发生器 (Play)", play.Text);
        App.Pump(300);
        Assert.Equal(0f, App.Level(App.Tail(app.Played(0), 4096)));
    }

    [Fact]
    public void SoundEffects_DigitCalculationAndUnitSwitch_PlayThroughTheMixer()
    {
        using var app = new App();
        app.Type("1");
        // EndedSounds gets a name only once the mixer has played that effect to its end.
        Assert.True(App.WaitFor(() => app.EndedSounds.Contains("keypress")));
        app.Type("20");
        app.Press(Keys.Enter);
        app.Shortcut(Keys.Control | Keys.U);
        Assert.True(App.WaitFor(() => app.EndedSounds.Contains("calculation") && app.EndedSounds.Contains("unit_conversion")));
    }

    [Fact]
    public void HotKey_HidesTheWindowAndStopsTheTone_ThenShowsIt()
    {
        using var app = new App();
        app.Press(Keys.F7);
        app.Field<Button>("btnPlayTone").PerformClick();
        // 0x0312 is WM_HOTKEY; WndProc is called directly with id 9000.
        var hotKey = Message.Create(app.Form.Handle, 0x0312, (IntPtr)9000, IntPtr.Zero);
        var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

        wndProc.Invoke(app.Form, new object[] { hotKey });
        Assert.False(app.Form.Visible);
        Assert.False(app.Field<bool>("_isTonePlaying"));
        Assert.Equal("播放发生器 (Play)", app.Field<Button>("btnPlayTone").Text);

        wndProc.Invoke(app.Form, new object[] { hotKey });
        Assert.True(app.Form.Visible);
    }

    [Fact]
    public void Exit_PlaysExitSound_SavesPianoSettings_AndReleasesTheOutput()
    {
        // Not in a using block, because the assertions run after Dispose has closed the form.
        var app = new App();
        app.Press(Keys.F8);
        app.Press(Keys.PageUp);
        app.Field<ComboBox>("cboKey").SelectedIndex = 3;
        app.Field<ComboBox>("cboProgram").SelectedIndex = 5;
        var output = app.Field<IWavePlayer>("_waveOutDevice");

        app.Dispose();

        Assert.Contains("exit", app.EndedSounds);
        Assert.Equal(PlaybackState.Stopped, output.PlaybackState);
        var settings = File.ReadAllLines(App.SettingsFile);
        // PageUp made the octave 5, and key and program are saved as combo indices.
        Assert.Contains("octave=5", settings);
        Assert.Contains("key=3", settings);
        Assert.Contains("program=5", settings);
    }
}
