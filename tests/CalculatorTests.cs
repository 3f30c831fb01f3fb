/*
 * Drives Form1 through App much as a user would: it types a BPM, presses Enter, F7 and Ctrl+U, and
 * clicks buttons, then reads the form's private fields by reflection to check the results
 * dictionary, tree, labels and dialogs. Some tests call SmartMixingAdvisor.GetSmartAdvice directly
 * to pin down its BPM bands and vocal keyword groups. Tests that construct a second App with
 * fresh: false check what the first one saved to piano_settings.dat and mix_stats.dat.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AudioCalculatorApp;
using Xunit;

/// <summary>The BPM calculator and its panels (JOBS 1 to 8).</summary>
public class CalculatorTests
{
    [Fact]
    public void Bpm_Enter_FillsResultsTree_AndSelectedNodeShowsItsText()
    {
        using var app = new App();
        app.Type("120");
        app.Press(Keys.Enter);

        // At 120 BPM a quarter note lasts 60000 / 120 = 500 ms, and each later value halves it;
        // the last, 62.5, appears as 62.
        Assert.Equal("500 / 250 / 125 / 62 ms", app.Results["压缩释放时间"]);
        var tree = app.Field<TreeView>("treeResults");
        Assert.Equal("📊 计算结果 (BPM: 120)", tree.Nodes[0].Text);
        // Selecting a node has to fill txtNodeContent with that node's text; here it is the first
        // node's second child, which holds the delay rows.
        tree.SelectedNode = tree.Nodes[0].Nodes[1];
        // In the 1/4 row, 500.0 is the straight note, 333.3 is two thirds of it and 750.0 is one
        // and a half times it.
        Assert.Contains("1/4 :  500.0ms        333.3ms        750.0ms", app.Field<TextBox>("txtNodeContent").Text);
        tree.SelectedNode = tree.Nodes[1];
        Assert.Contains("【1. 律动特征、空间计算与易错点警告】", app.Field<TextBox>("txtNodeContent").Text);
        Assert.Contains("累计计算 1 次", app.Field<Label>("lblStats").Text);
    }

    [Theory]
    [InlineData("")]
    [InlineData("0")]
    [InlineData("abc")]
    public void InvalidBpm_WarnsAndCalculatesNothing(string bpm)
    {
        using var app = new App();
        app.Field<TextBox>("txtBPM").Text = bpm;
        // Dialog's timer closes the message box, so Press returns instead of blocking in the modal
        // loop.
        var dialog = App.Dialog(() => app.Press(Keys.Enter));

        // Only the first line is compared, because Dialog joins every string field of the box with
        // newlines.
        Assert.Equal(("提示", "请输入有效的 BPM 数值！"), (dialog.Caption, dialog.Text.Split('\n')[0]));
        Assert.Empty(app.Field<TreeView>("treeResults").Nodes);
        Assert.Equal(0, app.Field<int>("_calcCount"));
    }

    [Fact]
    public void CtrlU_AfterCalculation_ShowsTimesInSeconds()
    {
        using var app = new App();
        app.Type("120");
        app.Press(Keys.Enter);
        // Ctrl+U reaches ProcessCmdKey and rewrites the results that already exist in seconds;
        // 62.5 ms becomes 0.063 s.
        app.Shortcut(Keys.Control | Keys.U);

        Assert.Equal("0.500 / 0.250 / 0.125 / 0.063 s", app.Results["压缩释放时间"]);
        Assert.StartsWith("1/4 :  0.500s", app.Results["延迟时间表"].Split('\n')[1]);
    }

    [Fact]
    public void VocalTypeChange_RegeneratesAdvice()
    {
        using var app = new App();
        app.Press(Keys.F7);
        app.Type("120");
        app.Press(Keys.Enter);
        Assert.Contains("通用人声处理链路", app.Results["智能混音建议"]);

        // The selection change alone, with no Enter, must rebuild the advice entry. Index 3 is the
        // soft/breathy female voice.
        app.Field<ComboBox>("cboVocalType").SelectedIndex = 3;
        Assert.Contains("当前选取特征：女声 (柔和/气声)", app.Results["智能混音建议"]);
        Assert.Contains("柔和/气声人声处理方案", app.Results["智能混音建议"]);
    }

    /// <summary>
    /// Each pair such as 59/60, 99/100 and 149/150 sits on a band edge, so moving a comparison by
    /// one fails a case.
    /// </summary>
    [Theory]
    [InlineData(59, "Ambient / Drone")]
    [InlineData(60, "Slow Ballad")]
    [InlineData(99, "R&B / Hip-Hop")]
    [InlineData(100, "Pop / Rock")]
    [InlineData(149, "Electronic / House")]
    [InlineData(150, "Drum and Bass")]
    [InlineData(175, "Speedcore")]
    public void SmartAdvice_PicksTheBpmBand(int bpm, string genre)
    {
        Assert.Contains("曲风定位：" + genre, SmartMixingAdvisor.GetSmartAdvice(bpm, "未指定"));
    }

    [Theory]
    [InlineData("男声 (深沉/浑厚)", "深沉/浑厚人声处理方案")]
    [InlineData("男声 (清亮/高亢)", "清亮/高亢人声处理方案")]
    [InlineData("女声 (强力/穿透)", "强力/穿透人声处理方案")]
    [InlineData("沙哑", "沙哑/粗糙人声处理方案")]
    [InlineData("浑厚 强力", "深沉/浑厚人声处理方案")]
    [InlineData("未指定 (常规默认处理)", "通用人声处理链路")]
    public void SmartAdvice_PicksTheFirstVocalKeywordGroup(string vocalType, string heading)
    {
        // The leading newline makes the heading match only at the start of a line.
        Assert.Contains("\n" + heading, SmartMixingAdvisor.GetSmartAdvice(120, vocalType));
    }

    [Fact]
    public void TapTempo_AveragesTaps_AndRestartsAfterAPause()
    {
        using var app = new App();
        app.Press(Keys.F7);
        var tap = app.Field<Button>("btnTapTempo");
        var bpm = app.Field<TextBox>("txtBPM");
        // Four taps 500 ms apart give three intervals of about 500 ms, and 60000 / 500 = 120 BPM.
        // The range absorbs timing jitter.
        for (int i = 0; i < 4; i++) { if (i > 0) Thread.Sleep(500); tap.PerformClick(); }
        Assert.InRange(int.Parse(bpm.Text), 118, 122);

        string before = bpm.Text;
        // After a gap of more than two seconds a single tap starts a new series, and one tap gives
        // no interval, so the BPM stays.
        Thread.Sleep(2100);
        tap.PerformClick();
        Assert.Equal(before, bpm.Text);
        Thread.Sleep(700);
        // The next tap comes 700 ms later: 60000 / 700 ≈ 85.7 BPM.
        tap.PerformClick();
        Assert.InRange(int.Parse(bpm.Text), 84, 88);
    }

    [Fact]
    public void AlgorithmDescription_ShowsItsDialog()
    {
        using var app = new App();
        app.Press(Keys.F7);
        var dialog = App.Dialog(() => app.Field<Button>("btnShowCalculationDetails").PerformClick());

        Assert.Equal("算法说明", dialog.Caption);
        Assert.Contains("1. 基础物理算法", dialog.Text);
        Assert.Contains("2. 频率算法", dialog.Text);
        Assert.Contains("3. 智能建议库", dialog.Text);
    }

    [Fact]
    public void F7_ShowsAdvancedControls_AndIsRestoredAtNextStart()
    {
        // The first App deletes both files. F7 must write advanced=1 at once, and the second App
        // reads it to show the advanced controls at start.
        using (var app = new App())
        {
            Assert.False(app.Field<Button>("btnTapTempo").Visible);
            app.Press(Keys.F7);
            Assert.True(app.Field<Button>("btnTapTempo").Visible);
            Assert.True(app.Field<Panel>("tonePanel").Visible);
            Assert.Contains("advanced=1", File.ReadAllLines(App.SettingsFile));
        }
        using (var again = new App(fresh: false))
        {
            Assert.True(again.Field<CheckBox>("chkUseSeconds").Visible);
            Assert.True(again.Field<Panel>("freqPanel").Visible);
        }
    }

    [Fact]
    public void FrequencyCalculator_C4()
    {
        using var app = new App();
        app.Press(Keys.F7);
        // Index 0 is C4. A speed of sound of about 343 m/s gives 1.31 m at 261.63 Hz, and MIDI
        // note 60 is middle C.
        app.Field<ComboBox>("cboNote").SelectedIndex = 0;

        Assert.Equal("261.63 Hz", app.Field<TextBox>("txtFrequency").Text);
        Assert.Equal("声波波长: 1.31 m", app.Field<Label>("lblWavelength").Text);
        Assert.Equal("MIDI 音符: 60", app.Field<Label>("lblMidiNote").Text);
        Assert.Equal("60", app.Results["MIDI 音符"]);
    }

    [Fact]
    public void Start_CountsLaunchesAndCalculations()
    {
        using (var app = new App())
        {
            Assert.Contains("第 1 次相遇", app.Field<Label>("lblStats").Text);
            app.Type("90");
            app.Press(Keys.Enter);
        }
        using var again = new App(fresh: false);
        // mix_stats.dat holds the launch count, then the calculation count. A restart raises only
        // the first.
        Assert.Equal("⏱️ 记录时光：这是我们第 2 次相遇，已累计计算 1 次律动。", again.Field<Label>("lblStats").Text);
        Assert.Equal(new[] { "2", "1" }, File.ReadAllLines(App.StatsFile));
    }
}
