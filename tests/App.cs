using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AudioCalculatorApp;
using NAudio.Wave.SampleProviders;

/// <summary>
/// Form1 started as Program.Main starts it and shown, with the stand-ins' files of its own
/// (WINMM_WAVE_OUT_FILE, WINMM_MIDI_OUT_FILE), driven as the keyboard and the message loop drive it.
/// </summary>
sealed class App : IDisposable
{
    const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102;

    public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string SettingsFile = Path.Combine(BaseDir, "piano_settings.dat");
    public static readonly string StatsFile = Path.Combine(BaseDir, "mix_stats.dat");

    public readonly Form1 Form;
    public readonly string SoundFile = Path.GetTempFileName();
    public readonly string MidiOutFile = Path.GetTempFileName();
    /// <summary>The sound effects whose provider the mixer has finished playing, by name.</summary>
    public readonly ConcurrentQueue<string> EndedSounds = new ConcurrentQueue<string>();

    /// <param name="fresh">false keeps mix_stats.dat and piano_settings.dat from before.</param>
    public App(bool fresh = true)
    {
        if (fresh) { File.Delete(SettingsFile); File.Delete(StatsFile); }
        Environment.SetEnvironmentVariable("WINMM_WAVE_OUT_FILE", SoundFile);
        Environment.SetEnvironmentVariable("WINMM_MIDI_OUT_FILE", MidiOutFile);
        Form = new Form1();
        var bank = (IDictionary)Field<object>("_soundBank");
        Field<MixingSampleProvider>("_mixer").MixerInputEnded += (s, e) =>
        {
            var sound = e.SampleProvider.GetType().GetField("_cachedSound", Members)?.GetValue(e.SampleProvider);
            foreach (string name in bank.Keys) if (bank[name] == sound) EndedSounds.Enqueue(name);
        };
        Form.Show();
        Pump(300);
    }

    public static void Pump(int ms)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        do { Application.DoEvents(); Thread.Sleep(5); } while (DateTime.Now < end);
    }

    public T Field<T>(string name) => (T)typeof(Form1).GetField(name, Members).GetValue(Form);

    public Dictionary<string, string> Results => Field<Dictionary<string, string>>("_resultData");

    /// <summary>The innermost focused control, where the keyboard's messages go.</summary>
    Control Focused
    {
        get
        {
            Control c = Form;
            while (c is ContainerControl cc && cc.ActiveControl != null) c = cc.ActiveControl;
            return c;
        }
    }

    /// <summary>A key message handed on as the message loop does: pre-processing, then WndProc.</summary>
    void Send(int message, IntPtr wParam)
    {
        var target = Focused;
        var m = Message.Create(target.Handle, message, wParam, IntPtr.Zero);
        if (!target.PreProcessMessage(ref m))
            typeof(Control).GetMethod("WndProc", Members).Invoke(target, new object[] { m });
        Pump(20);
    }

    public void KeyDown(Keys key) => Send(WM_KEYDOWN, (IntPtr)key);
    public void KeyUp(Keys key) => Send(WM_KEYUP, (IntPtr)key);
    public void Press(Keys key) { KeyDown(key); KeyUp(key); }

    public void Type(string text)
    {
        foreach (char c in text)
        {
            var key = (Keys)char.ToUpperInvariant(c);
            KeyDown(key);
            Send(WM_CHAR, (IntPtr)c);
            KeyUp(key);
        }
    }

    /// <summary>A key with modifiers, as it reaches Form1.ProcessCmdKey.</summary>
    public void Shortcut(Keys keyData)
    {
        var m = Message.Create(Form.Handle, WM_KEYDOWN, (IntPtr)(keyData & Keys.KeyCode), IntPtr.Zero);
        typeof(Form1).GetMethod("ProcessCmdKey", Members).Invoke(Form, new object[] { m, keyData });
        Pump(20);
    }

    /// <summary>
    /// Runs an action that opens a modal message box, closes the box and returns its caption and
    /// text; (null, null) when none opened.
    /// </summary>
    public static (string Caption, string Text) Dialog(Action action)
    {
        string caption = null, text = null;
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (box == null) return;
                timer.Stop();
                caption = box.Text;
                text = string.Join("\n", box.GetType().GetFields(Members)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
            };
            timer.Start();
            action();
            Pump(100);
        }
        return (caption, text);
    }

    /// <summary>Pumps until the condition holds, for at most the given time.</summary>
    public static bool WaitFor(Func<bool> condition, int ms = 3000)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        while (!condition() && DateTime.Now < end) Pump(20);
        return condition();
    }

    #region sound written by the winmm stand-in (44100 Hz stereo float)
    public long SoundMark => new FileInfo(SoundFile).Length;

    /// <summary>The left channel of what was played since the mark.</summary>
    public float[] Played(long from)
    {
        var bytes = File.ReadAllBytes(SoundFile);
        var left = new float[Math.Max(0, (bytes.Length - from) / 8)];
        for (int i = 0; i < left.Length; i++) left[i] = BitConverter.ToSingle(bytes, (int)from + i * 8);
        return left;
    }

    /// <summary>The strongest frequency between 100 and 1000 Hz (Goertzel, 0.5 Hz steps).</summary>
    public static double Peak(float[] samples)
    {
        double best = 0, bestFrequency = 0;
        for (double f = 100; f <= 1000; f += 0.5)
        {
            double coefficient = 2 * Math.Cos(2 * Math.PI * f / 44100), s1 = 0, s2 = 0;
            foreach (float x in samples) { double s = x + coefficient * s1 - s2; s2 = s1; s1 = s; }
            double power = s1 * s1 + s2 * s2 - coefficient * s1 * s2;
            if (power > best) { best = power; bestFrequency = f; }
        }
        return bestFrequency;
    }

    public static float[] Tail(float[] samples, int count) => samples.Skip(Math.Max(0, samples.Length - count)).ToArray();

    public static float Level(IEnumerable<float> samples) => samples.Max(x => Math.Abs(x));
    #endregion

    public void Dispose()
    {
        // Closed as the user closes it, so the program releases its devices.
        if (!Form.IsDisposed) Form.Close();
        Pump(50);
        File.Delete(SoundFile);
        File.Delete(MidiOutFile);
    }
}
