/*
 * Exercises RhythmAnalyzer directly, without the form. Captured starts a capture and records the
 * given MIDI notes, and each test then checks Analyze or the timeout and capture rules.
 */
using System;
using System.Reflection;
using AudioCalculatorApp;
using Xunit;

/// <summary>The rules that key detection rests on (JOB 15).</summary>
public class RhythmAnalyzerTests
{
    static RhythmAnalyzer Captured(params int[] notes)
    {
        var analyzer = new RhythmAnalyzer();
        analyzer.StartCapture();
        foreach (int note in notes) analyzer.RecordNote(note);
        return analyzer;
    }

    [Fact]
    public void ANaturalMinorMelody_GivesAMinor()
    {
        // A4 C5 E5 A4 B4 C5 D5 E5 C5 B4 A4 G4 A4 E4 A4
        var result = Captured(69, 72, 76, 69, 71, 72, 74, 76, 72, 71, 69, 67, 69, 64, 69).Analyze();

        // The histogram counts A 5, C 3, E 3, B 2, D 1 and G 1, which correlates best with the
        // minor profile on A.
        Assert.Equal(("A", "小调"), (result.Key, result.Mode));
        Assert.StartsWith("检测结果：A 小调", result.Summary);
    }

    [Fact]
    public void TooFewNotes_GiveNoKey()
    {
        var result = Captured(60, 64, 67).Analyze();

        Assert.Null(result.Key);
        Assert.Contains("太少（3 个）", result.Summary);
    }

    [Fact]
    public void Capture_EndsAfterAPause_AndIgnoresNotesOutsideIt()
    {
        var analyzer = Captured(60);
        Assert.False(analyzer.CheckTimeout());

        // Backdating the last note by exactly PauseTimeoutMs meets the >= test in CheckTimeout.
        typeof(RhythmAnalyzer).GetField("_lastNoteTime", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(analyzer, DateTime.Now.AddMilliseconds(-RhythmAnalyzer.PauseTimeoutMs));
        Assert.True(analyzer.CheckTimeout());
        Assert.False(analyzer.IsCapturing);

        // A note recorded after the capture ends is ignored, and StartCapture clears the notes
        // kept.
        analyzer.RecordNote(62);
        Assert.Equal(1, analyzer.NoteCount);
        analyzer.StartCapture();
        Assert.Equal(0, analyzer.NoteCount);
    }
}
