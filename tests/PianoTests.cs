/*
 * Tests piano mode and everything it sends out. Play holds a key, then reads the audio the form
 * wrote to the App's sound file from a mark taken just before. Goertzel peaks and amplitude levels
 * then check pitch, decay and release. MIDI output is checked as the byte lines collected in
 * MidiOutFile, and MIDI input is fed from a file named in WINMM_MIDI_IN_FILE. Further tests cover
 * SoundFont loading from piano_settings.dat, key detection through the form, and screen-reader
 * announcements captured from Console.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AudioCalculatorApp;
using Xunit;

/// <summary>Piano mode and what it plays through (JOBS 11 to 16).</summary>
public class PianoTests
{
    /// <summary>Holds a piano key for a moment; returns what was played from key down on.</summary>
    static float[] Play(App app, Keys key)
    {
        // The mark is taken before key down so that only this note is read back. Skipping the
        // leading zeros puts the note's onset at index 0.
        long mark = app.SoundMark;
        app.KeyDown(key);
        App.Pump(300);
        app.KeyUp(key);
        App.Pump(250);
        return app.Played(mark).SkipWhile(x => x == 0).ToArray();
    }

    static string NoteLabel(App app) => app.Field<Label>("lblNoteDisplay").Text;

    [Fact]
    public void F8_ThenKeys_PlayOnTheBuiltInSynth_OctaveAndKeyMoveTheNote()
    {
        using var app = new App();
        app.Press(Keys.F8);
        // In octave 4 the E key plays E4, 329.63 Hz. 8192 samples are about 0.19 s at 44100 Hz.
        var e4 = Play(app, Keys.E);
        Assert.Equal("♪ E4", NoteLabel(app));
        Assert.InRange(App.Peak(e4.Take(8192).ToArray()), 328, 331);
        // Later samples are quieter than the onset, so the note decays while it is held.
        Assert.True(App.Level(e4.Skip(8000).Take(2000)) < App.Level(e4.Take(2000)));
        // The note must fall fully silent within the 250 ms after key up.
        Assert.Equal(0f, App.Level(App.Tail(e4, 1000)));

        // PageUp raises the octave by one, so Q, the octave's C, plays C5 at 523.25 Hz.
        app.Press(Keys.PageUp);
        Assert.Equal("八度: C5", app.Field<Label>("lblPianoOctave").Text);
        Assert.InRange(App.Peak(Play(app, Keys.Q).Take(8192).ToArray()), 522, 525);
        Assert.Equal("♪ C5", NoteLabel(app));

        app.Press(Keys.PageDown);
        // PageDown returns to octave 4, and key index 2 moves Q up two semitones to D4 at 293.66
        // Hz.
        app.Field<ComboBox>("cboKey").SelectedIndex = 2;
        Assert.InRange(App.Peak(Play(app, Keys.Q).Take(8192).ToArray()), 292, 295);
        Assert.Equal("♪ D4", NoteLabel(app));
    }

    [Fact]
    public void MidiOutputDevice_GetsProgramChangeAndNotes()
    {
        using var app = new App();
        app.Press(Keys.F8);
        var devices = app.Field<ComboBox>("cboMidiDevice");
        Assert.Equal(2, devices.Items.Count);
        // Entry 1 routes notes to the MIDI output whose bytes the App collects in MidiOutFile.
        devices.SelectedIndex = 1;
        app.Press(Keys.Q);
        app.Field<ComboBox>("cboProgram").SelectedIndex = 40;

        // Expected MIDI: program change to 0, note on 0x3C (60) at velocity 0x64 (100), its note
        // off, then a program change to 0x28 (40) from the combo.
        Assert.Equal(new[] { "C0 00", "90 3C 64", "80 3C 00", "C0 28" }, File.ReadAllLines(app.MidiOutFile));
    }

    [Fact]
    public void MidiInputDevice_NotesPlayShowAndAreRecorded()
    {
        string input = Path.GetTempFileName();
        // 0x43 is note 67, G4, at velocity 0x50 (80), followed by its note off.
        File.WriteAllLines(input, new[] { "90 43 50", "80 43 00" });
        // Set before the App constructs the form, so the input device reads this file.
        Environment.SetEnvironmentVariable("WINMM_MIDI_IN_FILE", input);
        using var app = new App();
        var pianoMode = app.Field<Button>("btnPianoMode");
        Assert.True(pianoMode.Visible);
        pianoMode.PerformClick();
        var detect = app.Field<Button>("btnDetectRhythm");
        // Capture starts before the input is chosen, so the incoming note is recorded.
        detect.PerformClick();
        long mark = app.SoundMark;
        app.Field<ComboBox>("cboMidiIn").SelectedIndex = 1;

        Assert.True(App.WaitFor(() => NoteLabel(app) == "♪ G4"));
        Assert.Equal(1, app.Field<RhythmAnalyzer>("_rhythmAnalyzer").NoteCount);
        // The second click ends the capture and analyzes. One note is below MinNotes, so the
        // result is the too-few message.
        var dialog = App.Dialog(() => detect.PerformClick());
        Assert.Contains("（1 个）", dialog.Text);
        App.Pump(600);
        var played = app.Played(mark);
        Assert.True(App.Level(played) > 0.01f);
        // The last 4410 samples (0.1 s) must be silent after the note off.
        Assert.Equal(0f, App.Level(App.Tail(played, 4410)));
        File.Delete(input);
    }

    [Fact]
    public void SoundFont_FromSettings_ListsItsPresets_AndSetsThePatch()
    {
        const string soundFont = "/usr/share/sounds/sf2/TimGM6mb.sf2";
        File.Delete(App.StatsFile);
        File.WriteAllText(App.SettingsFile, "sf2=" + soundFont + "\n");
        using var app = new App(fresh: false);
        var engine = app.Field<PianoEngine>("_pianoEngine");
        // The SoundFont loads asynchronously, so the test waits up to 15 s for it.
        Assert.True(App.WaitFor(() => engine.Sf2Loaded, 15000));

        var programs = app.Field<ComboBox>("cboProgram");
        var presets = engine.Sf2PresetList;
        Assert.Equal(presets.Count, programs.Items.Count);
        // Items read "patch: name".
        Assert.Equal($"{presets[0].Patch}: {presets[0].Name}", programs.Items[0]);
        int drumKit = presets.Count - 1;
        // Choosing the last preset must set CurrentProgram to that preset's patch number, not to
        // its list position.
        programs.SelectedIndex = drumKit;
        Assert.Equal(presets[drumKit].Patch, engine.CurrentProgram);
    }

    [Fact]
    public void SoundFont_PositionsOtherThanPrograms_KeepTheChosenPreset_ThroughPianoModeAndRestart()
    {
        // TimGM6mb with its odd bank-0 programs moved to bank 1: list position 1 is program 2.
        var bytes = File.ReadAllBytes("/usr/share/sounds/sf2/TimGM6mb.sf2");
        // In an SF2 phdr chunk, the size follows the tag and each preset header is 38 bytes, with
        // the preset number at offset 20 and the bank at 22. The loop stops before the final
        // terminal record.
        int phdr = System.Text.Encoding.ASCII.GetString(bytes).IndexOf("phdr");
        for (int at = phdr + 8; at < phdr + 8 + BitConverter.ToInt32(bytes, phdr + 4) - 38; at += 38)
            if (BitConverter.ToUInt16(bytes, at + 22) == 0 && BitConverter.ToUInt16(bytes, at + 20) % 2 == 1) bytes[at + 22] = 1;
        string soundFont = Path.GetTempFileName();
        File.WriteAllBytes(soundFont, bytes);
        File.WriteAllText(App.SettingsFile, "sf2=" + soundFont + "\n");

        // The first start chooses list position 1. The second must restore it from the saved
        // settings alone.
        for (int start = 0; start < 2; start++)
        {
            using var app = new App(fresh: false);
            var engine = app.Field<PianoEngine>("_pianoEngine");
            var programs = app.Field<ComboBox>("cboProgram");
            Assert.True(App.WaitFor(() => engine.Sf2Loaded, 15000));
            app.Press(Keys.F8);
            if (start == 0) programs.SelectedIndex = 1;
            // Leaving and re-entering piano mode must not reset the program to the list position.
            app.Press(Keys.F8);
            app.Press(Keys.F8);

            Assert.Equal(2, engine.CurrentProgram);
            Assert.Equal("2: Piano 3", programs.SelectedItem);
        }
        File.Delete(soundFont);
    }

    [Fact]
    public void SoundFont_Unreadable_LeavesTheGmList()
    {
        string bad = Path.GetTempFileName();
        File.WriteAllText(bad, "not a SoundFont");
        File.WriteAllText(App.SettingsFile, "sf2=" + bad + "\n");
        using var app = new App(fresh: false);
        // Gives the failed load time to finish before checking that the 128 GM names remain.
        App.Pump(1000);

        Assert.False(app.Field<PianoEngine>("_pianoEngine").Sf2Loaded);
        Assert.Equal(128, app.Field<ComboBox>("cboProgram").Items.Count);
        Assert.Equal("0: 大钢琴", app.Field<ComboBox>("cboProgram").Items[0]);
        File.Delete(bad);
    }

    [Fact]
    public void KeyDetection_GMajorScale_ShowsGMajor()
    {
        using var app = new App();
        app.Press(Keys.F8);
        var detect = app.Field<Button>("btnDetectRhythm");
        detect.PerformClick();
        // G3 A3 B3 C4 D4 E4 F#4 G4
        foreach (var key in new[] { Keys.B, Keys.N, Keys.M, Keys.Q, Keys.W, Keys.E, Keys.D5, Keys.T })
            app.Press(key);
        // The second click stops the capture and analyzes 8 notes, enough for a key.
        var dialog = App.Dialog(() => detect.PerformClick());

        Assert.Equal("调性检测结果", dialog.Caption);
        Assert.Contains("检测结果：G 大调", dialog.Text);
        Assert.Equal("🎵 调性检测", detect.Text);
    }

    [Fact]
    public void ScreenReader_AltV_AnnouncesModeChangesAndNotes()
    {
        // Announcements go through RaiseAutomationNotification, which writes to Console here, so
        // redirecting Console.Out captures them.
        var spoken = new StringWriter();
        var console = Console.Out;
        Console.SetOut(spoken);
        try
        {
            using var app = new App();
            app.Press(Keys.F8);
            app.Press(Keys.Q);
            app.Shortcut(Keys.Alt | Keys.V);
            app.Press(Keys.W);
            app.Press(Keys.F8);
            app.Shortcut(Keys.Alt | Keys.V);
            app.Press(Keys.F8);
        }
        finally { Console.SetOut(console); }

        // Q is not announced because the reader is still off. After Alt+V, W is announced as D4
        // and leaving piano mode is announced. The last F8, after the reader is switched off, adds
        // nothing.
        Assert.Equal(new[] { "屏幕阅读器播报已开启", "D4", "钢琴模式已关闭", "屏幕阅读器播报已关闭" },
            spoken.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
