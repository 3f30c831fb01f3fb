/*
 * Runs a Windows Forms mixing helper that turns a typed or tapped BPM into delay, reverb,
 * compression and pitch-correction timings, shows note frequencies with a test-tone generator, and
 * offers a computer-keyboard piano with MIDI input, MIDI output and key detection. One NAudio
 * mixer feeds a single output device that starts at construction and stays open. Click sounds and
 * the test tone start and stop by being added to or removed from that mixer, and the piano engine
 * is handed the same mixer. The calculations write text blocks into one dictionary keyed by
 * tree-node tags, and BuildResultTree must run after them so that selecting a node can show its
 * stored text. Launch and calculation counts and the piano settings are kept as small text files
 * next to the executable, and a Ctrl+H global hotkey hides or shows the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Drawing;

namespace AudioCalculatorApp
{
    /// <summary>
    /// Owns every control, the audio chain and all feature state. The constructor order matters
    /// because later steps read controls and the mixer built by earlier ones.
    /// </summary>
    public class Form1 : Form
    {
        // --- Win32 API 引用 (用于全局热键) ---
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);
        /// <summary>
        /// Releases the Ctrl+H registration made in RegisterGlobalHotkey. It is called on user
        /// close, and only when registration succeeded.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        /// <summary>
        /// Brings the window in front of other applications when the hotkey shows it again.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Modifier flag passed to RegisterHotKey, so the registered combination is Control plus H.
        /// </summary>
        private const int MOD_CONTROL = 0x0002;
        /// <summary>
        /// Window message the system posts when a registered hotkey is pressed. WndProc matches it
        /// together with HOTKEY_ID in wParam.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Identifier of this window's only hotkey. The same value is used for registering, for
        /// matching messages and for unregistering.
        /// </summary>
        private const int HOTKEY_ID = 9000;

        // --- 音频引擎核心 ---
        private IWavePlayer? _waveOutDevice;
        /// <summary>
        /// Shared 44100 Hz stereo float mixer. Every sound reaches the output by being added here
        /// as an input, so each input must use this same format.
        /// </summary>
        private MixingSampleProvider? _mixer;
        /// <summary>
        /// Test-tone source, created once. The play button adds it to or removes it from the mixer,
        /// and its frequency, gain and waveform are changed in place.
        /// </summary>
        private SignalGenerator? _signalGenerator;

        // 内存缓存池 (预加载音效)
        private Dictionary<string, CachedSound> _soundBank = new Dictionary<string, CachedSound>();

        /// <summary>
        /// Decodes a WAV resource into memory once, converting it to 44100 Hz and turning mono into
        /// stereo. Each later playback then only copies floats instead of decoding again.
        /// </summary>
        private class CachedSound
        {
            /// <summary>
            /// Interleaved samples in WaveFormat's channel layout. Every provider playing this
            /// sound reads the same array.
            /// </summary>
            public float[] AudioData { get; private set; }
            public WaveFormat WaveFormat { get; private set; }

            /// <summary>
            /// Reads the whole stream at construction. A resource that is not a readable WAV throws
            /// here, and PreloadSounds catches it.
            /// </summary>
            public CachedSound(Stream resourceStream)
            {
                using (var ms = new MemoryStream())
                {
                    // Copies the resource into a MemoryStream so the reader works on an in-memory,
                    // seekable copy. The position is rewound afterwards because CopyTo leaves it
                    // at the end.
                    resourceStream.CopyTo(ms);
                    ms.Position = 0;
                    // WaveFileReader parses the header. Its Length is the size of the audio data
                    // in bytes.
                    using (var reader = new WaveFileReader(ms))
                    {
                        // Resamples to 44100 Hz whatever the file's own rate, matching the mixer's
                        // sample rate.
                        var resampler = new WdlResamplingSampleProvider(reader.ToSampleProvider(), 44100);
                        // Mono becomes stereo to match the mixer's two channels. Any other channel
                        // count passes through unchanged.
                        ISampleProvider sampleProvider = resampler.WaveFormat.Channels == 1
                            ? new MonoToStereoSampleProvider(resampler)
                            : resampler;
                        
                        // Stores the format of the converted stream, not the file's format, so
                        // CachedSoundSampleProvider reports what the mixer expects.
                        WaveFormat = sampleProvider.WaveFormat;
                        // This is only a capacity hint. Length is in bytes, and dividing by four
                        // estimates the count of 32-bit samples; the list grows if resampling or
                        // stereo conversion yields more.
                        var wholeFile = new List<float>((int)(reader.Length / 4));
                        // Holds one second of output per read: for 44100 Hz stereo that is 88200
                        // floats.
                        var readBuffer = new float[sampleProvider.WaveFormat.SampleRate * sampleProvider.WaveFormat.Channels];
                        int samplesRead;
                        // Reads until the provider returns zero, which means the source is
                        // exhausted.
                        while ((samplesRead = sampleProvider.Read(readBuffer, 0, readBuffer.Length)) > 0)
                        {
                            // Take keeps only the samples filled by this read, so a final partial
                            // buffer adds no stale values.
                            wholeFile.AddRange(readBuffer.Take(samplesRead));
                        }
                        AudioData = wholeFile.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// A single playback cursor over a CachedSound. A new instance is made for each play, so
        /// the same sound can overlap itself in the mixer.
        /// </summary>
        private class CachedSoundSampleProvider : ISampleProvider
        {
            private readonly CachedSound _cachedSound;
            /// <summary>
            /// Index of the next sample to copy from AudioData. It only moves forward, so an
            /// instance plays its sound once.
            /// </summary>
            private long _position;
            public CachedSoundSampleProvider(CachedSound cachedSound) { _cachedSound = cachedSound; }
            public int Read(float[] buffer, int offset, int count)
            {
                // Counts the samples still left. It is zero once the end is reached, and from then
                // on every Read returns 0.
                var availableSamples = _cachedSound.AudioData.Length - _position;
                // Copies at most what was requested. For example, with 100 samples left and a
                // count of 1024, it copies 100.
                var samplesToCopy = Math.Min(availableSamples, count);
                Array.Copy(_cachedSound.AudioData, _position, buffer, offset, samplesToCopy);
                _position += samplesToCopy;
                // The cast fits in an int because samplesToCopy is never more than count.
                return (int)samplesToCopy;
            }
            /// <summary>
            /// Reports the converted format stored in the CachedSound, which matches the mixer.
            /// </summary>
            public WaveFormat WaveFormat => _cachedSound.WaveFormat;
        }

        // --- 功能变量 ---
        private bool _isTonePlaying = false;
        /// <summary>
        /// Millisecond timestamps of recent taps, oldest first, at most five.
        /// </summary>
        private List<long> _tapTimes = new List<long>();
        /// <summary>
        /// The last BPM accepted by Calculate. It stays 0 until the first valid calculation, and
        /// UpdateStatsDisplay uses that to choose its text.
        /// </summary>
        private int _currentBpm = 0;
        /// <summary>
        /// Set by the first valid calculation. Unit and vocal-type changes only recompute when it
        /// is true.
        /// </summary>
        private bool _isCalculationDone = false;
        /// <summary>
        /// True only when RegisterHotKey succeeded, so closing unregisters only a hotkey that
        /// exists.
        /// </summary>
        private bool _hotkeyRegistered = false;
        /// <summary>
        /// Both counters are read from and written to _statsFilePath as two lines, launch count
        /// first.
        /// </summary>
        private int _launchCount = 0;
        private int _calcCount = 0;
        /// <summary>
        /// The file lives beside the executable. SaveStats swallows any write error, so the counts
        /// may simply not persist.
        /// </summary>
        private readonly string _statsFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mix_stats.dat");
        /// <summary>
        /// Keys are the Tag strings of the tree nodes, including group tags such as 混响参数 and
        /// _root_calc. TreeResults_AfterSelect looks up a node's text by that tag.
        /// </summary>
        private Dictionary<string, string> _resultData = new Dictionary<string, string>();  // 按结果项存储详细内容

        // --- 钢琴模式 ---
        private PianoEngine? _pianoEngine;
        /// <summary>
        /// True while the computer keyboard plays notes. OnKeyDown and ProcessCmdKey read it, and
        /// only TogglePianoMode changes it.
        /// </summary>
        private bool _pianoModeActive = false;
        /// <summary>
        /// Maps each cboMidiDevice position to a device index from GetMidiDeviceNames. Position 0,
        /// the built-in synth, maps to -1.
        /// </summary>
        private List<int> _midiOutDeviceIndices = new List<int>();

        // --- 屏幕阅读器 ---
        private bool _srEnabled = false;

        // --- 旋律分析 ---
        private RhythmAnalyzer _rhythmAnalyzer = new RhythmAnalyzer();
        /// <summary>
        /// Advanced mode shows the frequency and tone panels and the extra input controls. It is
        /// saved with the piano settings and restored at start.
        /// </summary>
        private bool _advancedMode = false;

        // GM 标准乐器名称
        private static readonly string[] GmProgramNames = {
            "0: 大钢琴", "1: 明亮钢琴", "2: 电钢琴", "3: 酒吧钢琴", "4: 电钢琴2", "5: 拨弦钢琴", "6: 大键琴", "7: 击弦古钢琴",
            "8: 钢片琴", "9: 钟琴", "10: 音乐盒", "11: 颤音琴", "12: 马林巴", "13: 木琴", "14: 管钟", "15: 扬琴",
            "16: 击杆风琴", "17: 拉杆风琴", "18: 摇滚风琴", "19: 教堂管风琴", "20: 簧风琴", "21: 手风琴", "22: 口琴", "23: 探戈手风琴",
            "24: 尼龙弦吉他", "25: 钢弦吉他", "26: 爵士电吉他", "27: 清音电吉他", "28: 闷音电吉他", "29: 过载吉他", "30: 失真吉他", "31: 吉他泛音",
            "32: 原声贝斯", "33: 指弹贝斯", "34: 拨片贝斯", "35: 无品贝斯", "36: 击弦贝斯1", "37: 击弦贝斯2", "38: 合成贝斯1", "39: 合成贝斯2",
            "40: 小提琴", "41: 中提琴", "42: 大提琴", "43: 低音提琴", "44: 颤弓弦乐", "45: 弹拨弦乐", "46: 竖琴", "47: 定音鼓",
            "48: 弦乐合奏1", "49: 弦乐合奏2", "50: 合成弦乐1", "51: 合成弦乐2", "52: 合唱啊", "53: 合唱噢", "54: 合成人声", "55: 管弦乐齐奏",
            "56: 小号", "57: 长号", "58: 大号", "59: 加弱音小号", "60: 法国号", "61: 铜管组", "62: 合成铜管1", "63: 合成铜管2",
            "64: 高音萨克斯", "65: 中音萨克斯", "66: 次中音萨克斯", "67: 上低音萨克斯", "68: 双簧管", "69: 英国管", "70: 巴松管", "71: 单簧管",
            "72: 短笛", "73: 长笛", "74: 竖笛", "75: 排箫", "76: 瓶子吹奏", "77: 尺八", "78: 口哨", "79: 奥卡利那笛",
            "80: 方波Lead", "81: 锯齿波Lead", "82: 蒸汽风琴Lead", "83: 锯齿合唱Lead", "84: 合唱Lead", "85: 太空Lead", "86: 第五Lead", "87: 贝斯+Lead",
            "88: 新世纪Pad", "89: 暖音Pad", "90: 多弦Pad", "91: 合唱Pad", "92: 弯弓Pad", "93: 金属Pad", "94: 光环Pad", "95: 横扫Pad",
            "96: 雨声FX", "97: 音轨FX", "98: 水晶FX", "99: 大气FX", "100: 明亮FX", "101: 精灵FX", "102: 回声FX", "103: 科幻FX",
            "104: 西塔尔", "105: 班卓琴", "106: 三味线", "107: 古筝", "108: 卡林巴", "109: 风笛", "110: 小提琴(民族)", "111: 唢呐",
            "112: 叮当铃", "113: 阿哥哥鼓", "114: 钢鼓", "115: 木鱼", "116: 太鼓", "117: 通通鼓", "118: 合成鼓", "119: 反钹",
            "120: 吉他品噪", "121: 呼吸声", "122: 海浪", "123: 鸟鸣", "124: 电话铃", "125: 直升机", "126: 鼓掌", "127: 枪声"
        };

        /// <summary>
        /// The audio engine must exist before PreloadSounds and InitializePiano use the mixer.
        /// InitializeCustomEvents attaches handlers before the dropdowns are filled, so the lists'
        /// initial selections already update the frequency and waveform.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            InitializeAudioEngine();
            PreloadSounds();
            ApplyDarkTheme();
            InitializeCustomEvents();

            // Both panels start hidden. LoadPianoSettings shows them again, together with the
            // extra inputs, if advanced mode was saved.
            this.freqPanel!.Visible = false;
            this.tonePanel!.Visible = false;
            SetAdvancedInputControls(false);  // 默认基础模式
            // Filling the note and octave lists fires the handlers attached above. They compute
            // the A4 frequency and set it on the signal generator before any tone plays.
            InitializeFrequencyCalculator();
            InitializeFunFeatures();

            // Also restores saved piano and mode settings. This may switch on advanced mode and
            // start loading a SoundFont in the background.
            InitializePiano();  // 初始化钢琴

            // Counts this start and saves it right away.
            LoadStats();

            // 键盘预览必须启用（全局快捷键捕获）
            this.KeyPreview = true;
        }

        /// <summary>
        /// RegisterHotKey needs a window handle, so registration waits until the handle exists
        /// rather than running in the constructor.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RegisterGlobalHotkey();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // 强制窗口获取前台和焦点
            this.BeginInvoke((Action)(() =>
            {
                // Posted with BeginInvoke so activation runs after the form has finished showing.
                // The caret then lands in the BPM box, ready for typing.
                this.Activate();
                this.txtBPM!.Focus();
            }));
        }

        // --- 数据持久化与统计逻辑 ---
        private void LoadStats()
        {
            // Any exception while reading is ignored. The counters keep their current values, and
            // the launch is still counted below.
            try
            {
                if (File.Exists(_statsFilePath))
                {
                    string[] lines = File.ReadAllLines(_statsFilePath);
                    // A file with fewer than two lines is ignored. A line that fails to parse sets
                    // its counter to 0, because TryParse writes 0 on failure.
                    if (lines.Length >= 2)
                    {
                        int.TryParse(lines[0], out _launchCount);
                        int.TryParse(lines[1], out _calcCount);
                    }
                }
            }
            catch { }

            // Every start is counted, whether or not the file was read. The count is saved at
            // once, so it persists even if no calculation follows.
            _launchCount++;
            SaveStats();
            UpdateStatsDisplay();
        }

        /// <summary>
        /// Overwrites the file with exactly two lines, launch count then calculation count, in the
        /// format LoadStats expects. Errors are swallowed.
        /// </summary>
        private void SaveStats()
        {
            try
            {
                // 仅保留基础统计：启动次数 + 计算次数
                File.WriteAllLines(_statsFilePath, new string[]
                {
                    _launchCount.ToString(),
                    _calcCount.ToString()
                });
            }
            catch { }
        }

        private void UpdateStatsDisplay()
        {
            // _currentBpm is 0 until a valid calculation, so this first text leaves out the BPM.
            if (_currentBpm == 0)
            {
                lblStats!.Text = $"⏱️ 记录时光：这是我们第 {_launchCount} 次相遇，已累计计算 {_calcCount} 次律动。";
            }
            else
            {
                lblStats!.Text = $"⏱️ 记录时光：第 {_launchCount} 次相遇 | 累计计算 {_calcCount} 次 | 当前BPM: {_currentBpm}";
            }
        }

        // --- 无缝音频引擎初始化 ---
        private void InitializeAudioEngine()
        {
            // Any exception is shown in a message box and the form keeps running. Fields created
            // before the failure stay set and later ones stay null; PlaySoundEffect checks _mixer
            // for null.
            try
            {
                // A 50 ms desired latency over three buffers keeps the delay between an action and
                // its sound short.
                _waveOutDevice = new WaveOutEvent { DesiredLatency = 50, NumberOfBuffers = 3 };
                // ReadFully makes the mixer return full buffers of silence even with no inputs.
                // The device can therefore play continuously, and a new input is heard as soon as
                // it is added.
                _mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)) { ReadFully = true };
                // The parameterless SignalGenerator constructor gives 44100 Hz stereo, matching
                // the mixer. Gain 0.1 matches the volume slider's starting value of 10.
                _signalGenerator = new SignalGenerator { Gain = 0.1, Frequency = 440, Type = SignalGeneratorType.Sin };
                
                // 将混音器连接到硬件输出（常驻通道）
                _waveOutDevice.Init(_mixer); 
                // Playback starts once and runs for the life of the form. Sounds start and stop by
                // changing mixer inputs, never by stopping the device.
                _waveOutDevice.Play();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"音频引擎初始化失败: {ex.Message}", "错误");
            }
        }

        /// <summary>
        /// Decodes the four effect sounds into _soundBank at startup. If one fails, those loaded
        /// before it stay and the rest are missing, and PlaySoundEffect then silently skips the
        /// missing keys.
        /// </summary>
        private void PreloadSounds()
        {
            try
            {
                _soundBank["calculation"] = new CachedSound(Properties.Resources.calculation);
                _soundBank["exit"] = new CachedSound(Properties.Resources.exit);
                _soundBank["keypress"] = new CachedSound(Properties.Resources.keypress);
                _soundBank["unit_conversion"] = new CachedSound(Properties.Resources.unit_conversion);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a cached sound by adding a fresh cursor to the mixer. It returns without sound
        /// when the mixer is missing or the key was not loaded; repeated calls overlap rather than
        /// restart.
        /// </summary>
        private void PlaySoundEffect(string key)
        {
            if (_mixer == null || !_soundBank.ContainsKey(key))
            {
                return;
            }

            var sampleProvider = new CachedSoundSampleProvider(_soundBank[key]);
            _mixer.AddMixerInput(sampleProvider);
        }

        /// <summary>
        /// Hooks up the handlers that InitializeComponent does not wire. It runs before the lists
        /// are filled, so filling them triggers these handlers once.
        /// </summary>
        private void InitializeCustomEvents()
        {
            this.txtBPM!.KeyDown += TxtBPM_KeyDown;
            this.txtBPM!.KeyPress += TxtBPM_KeyPress;
            this.chkUseSeconds!.CheckedChanged += ChkUseSeconds_CheckedChanged;

            this.cboNote!.SelectedIndexChanged += (s, e) => UpdateFrequencyAndTone();
            this.cboOctave!.SelectedIndexChanged += (s, e) => UpdateFrequencyAndTone();

            this.btnPlayTone!.Click += BtnPlayTone_Click;
            this.trackBarVolume!.Scroll += TrackBarVolume_Scroll;
            this.cboWaveType!.SelectedIndexChanged += CboWaveType_SelectedIndexChanged;

            this.treeResults!.AfterSelect += TreeResults_AfterSelect;

            this.btnPianoMode!.Click += BtnPianoMode_Click;
            this.cboMidiDevice!.SelectedIndexChanged += CboMidiDevice_SelectedIndexChanged;
            this.btnLoadSf2!.Click += BtnLoadSf2_Click;
            // After a calculation, changing the vocal type regenerates only the advice text and
            // rebuilds the tree. The timing values and the calculation count stay as they are.
            this.cboVocalType!.SelectedIndexChanged += (s, e) => {
                if (_isCalculationDone && _currentBpm > 0) {
                    GenerateSmartAdvice(_currentBpm);
                    BuildResultTree(_currentBpm);
                }
            };
        }

        /// <summary>
        /// Offers twelve note names and octaves 0 to 8. Selecting A and 4 makes the first frequency
        /// shown 440 Hz.
        /// </summary>
        private void InitializeFrequencyCalculator()
        {
            string[] notes = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
            cboNote!.Items.AddRange(notes);
            cboNote.SelectedIndex = 9; // 默认 A
            for (int i = 0; i <= 8; i++) cboOctave!.Items.Add(i.ToString());
            cboOctave.SelectedIndex = 4; // 默认 4
            UpdateFrequencyAndTone();
        }

        /// <summary>
        /// The waveform list order is the order CboWaveType_SelectedIndexChanged maps by index, so
        /// the two must change together.
        /// </summary>
        private void InitializeFunFeatures()
        {
            cboWaveType!.Items.AddRange(new string[] { "正弦波 (Sine)", "方波 (Square)", "三角波 (Triangle)", "锯齿波 (SawTooth)", "白噪音 (White Noise)", "粉红噪音 (Pink Noise)" });
            cboWaveType.SelectedIndex = 0;

            cboVocalType!.Items.AddRange(new string[] { "未指定 (常规默认处理)", "男声 (深沉/浑厚)", "男声 (清亮/高亢)", "女声 (柔和/气声)", "女声 (强力/穿透)" });
            cboVocalType.SelectedIndex = 0;
        }

        // --- 按键事件 ---
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // ProcessCmdKey sees keys before the focused control. Returning true consumes them, so
            // these shortcuts work even while a text box has focus.
            if (keyData == (Keys.Control | Keys.U))
            {
                chkUseSeconds!.Checked = !chkUseSeconds.Checked;
                return true;
            }
            if (keyData == Keys.F8)
            {
                TogglePianoMode();
                return true;
            }
            if (keyData == Keys.F7)
            {
                ToggleAdvancedMode();
                return true;
            }
            if (keyData == (Keys.Alt | Keys.V))
            {
                _srEnabled = !_srEnabled;
                Announce(_srEnabled ? "屏幕阅读器播报已开启" : "屏幕阅读器播报已关闭", true);
                return true;
            }
            // PageUp and PageDown shift the octave only in piano mode. Otherwise they reach the
            // controls normally.
            if (_pianoModeActive && _pianoEngine != null)
            {
                if (keyData == Keys.PageUp)
                {
                    _pianoEngine.OctaveUp();
                    UpdatePianoOctaveDisplay();
                    return true;
                }
                if (keyData == Keys.PageDown)
                {
                    _pianoEngine.OctaveDown();
                    UpdatePianoOctaveDisplay();
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Plays a click only for digits and Backspace. Other characters get no sound but still
        /// reach the box.
        /// </summary>
        private void TxtBPM_KeyPress(object? sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back) PlaySoundEffect("keypress");
        }

        /// <summary>
        /// Enter runs the calculation and then moves focus to the result tree.
        /// </summary>
        private void TxtBPM_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Suppressing the key press keeps the Enter character from reaching the text box.
                e.SuppressKeyPress = true;
                btnCalculate!.PerformClick();
                // Focuses the tree even when the input was rejected, once the warning box has
                // closed.
                this.treeResults!.Focus();
            }
        }

        /// <summary>
        /// With KeyPreview on, the form sees key-downs before its controls. Piano keys are played
        /// and swallowed, but not while a TextBox has focus, so text entry is not taken over.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_pianoModeActive && _pianoEngine != null && this.ActiveControl is not TextBox)
            {
                if (PianoEngine.IsPianoKey(e.KeyCode))
                {
                    _pianoEngine.NoteOn(e.KeyCode);
                    var noteName = _pianoEngine.GetNoteName(e.KeyCode);
                    if (noteName != null)
                    {
                        UpdateNoteDisplay(noteName);
                        Announce(noteName);
                        // Notes are recorded for key detection only while a capture is running.
                        if (_rhythmAnalyzer.IsCapturing)
                        {
                            int midi = _pianoEngine.KeyToMidiNotePublic(e.KeyCode);
                            if (midi >= 0) _rhythmAnalyzer.RecordNote(midi);
                        }
                    }
                    // Both flags are set so the key neither reaches the focused control nor
                    // produces a character.
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Sends a note-off for any released key whenever the engine exists, whatever the current
        /// mode.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (_pianoEngine != null)
            {
                _pianoEngine.NoteOff(e.KeyCode);
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Switching units recomputes only the timing texts and rebuilds the tree. The advice,
        /// sidechain and instrument texts keep their stored values, and the calculation count does
        /// not change.
        /// </summary>
        private void ChkUseSeconds_CheckedChanged(object? sender, EventArgs e)
        {
            PlaySoundEffect("unit_conversion");
            if (_isCalculationDone && _currentBpm > 0)
            {
                PerformCalculations(_currentBpm);
                BuildResultTree(_currentBpm);
            }
        }

        // --- 核心功能 ---
        private void btnCalculate_Click(object? sender, EventArgs e)
        {
            // Accepts only a positive integer. Anything else shows a warning and leaves all
            // previous results and counters untouched.
            if (!int.TryParse(this.txtBPM!.Text, out int bpm) || bpm <= 0)
            {
                MessageBox.Show("请输入有效的 BPM 数值！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            PlaySoundEffect("calculation");
            _currentBpm = bpm;
            _isCalculationDone = true;

            // All four text generators must run before BuildResultTree, which reads their entries
            // from _resultData to compose the group texts and to show them on selection.
            PerformCalculations(bpm); // 填充 _resultData
            GenerateSmartAdvice(bpm);
            CalculateSidechainSettings(bpm);
            GenerateInstrumentCompChart();

            BuildResultTree(bpm); // 构建 TreeView

            // Counted and saved only for a valid calculation. Recalculations for unit or
            // vocal-type changes do not add to it.
            _calcCount++;
            SaveStats();
            UpdateStatsDisplay();

            // 聚焦到树形结构
            if (this.treeResults!.Nodes.Count > 0)
            {
                this.treeResults.SelectedNode = this.treeResults.Nodes[0];
                this.treeResults.Focus();
            }
        }

        /// <summary>
        /// Averages the intervals between up to five recent taps into a BPM and writes it into the
        /// BPM box, without calculating. For example, taps at 0, 500 and 1000 ms give two 500 ms
        /// intervals, and 60000 / 500 = 120 BPM.
        /// </summary>
        private void btnTapTempo_Click(object? sender, EventArgs e)
        {
            // Converts DateTime.Now ticks to milliseconds. Only the differences between taps are
            // used.
            long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // A pause of more than two seconds starts a new series, so older taps do not pull the
            // average.
            if (_tapTimes.Count > 0 && (now - _tapTimes.Last()) > 2000) _tapTimes.Clear();

            _tapTimes.Add(now);
            // Keeping five taps means four intervals, so the result follows tempo changes within a
            // few taps.
            if (_tapTimes.Count > 5) _tapTimes.RemoveAt(0);
            // A single tap has no interval and changes nothing.
            if (_tapTimes.Count < 2) return;

            double averageInterval = 0;
            for (int i = 1; i < _tapTimes.Count; i++) averageInterval += (_tapTimes[i] - _tapTimes[i - 1]);
            averageInterval /= (_tapTimes.Count - 1);

            if (averageInterval > 0)
            {
                int calculatedBpm = (int)Math.Round(60000.0 / averageInterval);
                // Clamped to the range 30 to 999. For example, a 50 ms average gives 1200, which
                // is shown as 999.
                txtBPM!.Text = Math.Max(30, Math.Min(999, calculatedBpm)).ToString();
            }
        }

        /// <summary>结构化树形结果展示</summary>
        private void BuildResultTree(int bpm)
        {
            // BeginUpdate stops repainting while all the nodes are rebuilt. The matching EndUpdate
            // comes at the end.
            treeResults!.BeginUpdate();
            // Remembers the selected node's tag so the same item can be selected again after the
            // rebuild, for example when the units change.
            string? selectedTag = treeResults.SelectedNode?.Tag as string;
            treeResults.Nodes.Clear();

            // 1. 计算结果节点
            var rootCalc = new TreeNode($"📊 计算结果 (BPM: {bpm})")
            {
                Tag = "_root_calc"
            };

            // 基础概览
            var overviewContent = new StringBuilder();
            overviewContent.AppendLine($"当前 BPM: {bpm}");
            overviewContent.AppendLine($"单位显示: {(chkUseSeconds!.Checked ? "秒 (s)" : "毫秒 (ms)")}");
            overviewContent.AppendLine();

            // The overview text is built from entries PerformCalculations stored. Retune Speed's
            // text already carries its own label, so it is added without a prefix.
            if (_resultData.ContainsKey("压缩释放时间")) overviewContent.AppendLine("压缩释放时间: " + _resultData["压缩释放时间"]);
            if (_resultData.ContainsKey("Retune Speed")) overviewContent.AppendLine(_resultData["Retune Speed"]);
            if (_resultData.ContainsKey("Flex Tune")) overviewContent.AppendLine("Flex Tune: " + _resultData["Flex Tune"]);
            // Group and root nodes get composed text stored under their own tags, so selecting a
            // group shows its children's values together.
            _resultData["_root_calc"] = overviewContent.ToString();

            // 基础节点
            AddChildNode(rootCalc, "压缩释放时间");
            AddChildNode(rootCalc, "延迟时间表");

            // 混响参数子节点
            var reverbGroup = new TreeNode("混响参数") { Tag = "混响参数" };
            var reverbContent = new StringBuilder();
            // Each key gets a line in the group text when it has an entry, and always gets a child
            // node. A child without an entry shows the placeholder text when selected.
            foreach (var key in new[] { "房间混响时间", "大堂混响时间", "板式混响时间", "房间预延迟", "大堂预延迟", "板式预延迟" })
            {
                if (_resultData.ContainsKey(key)) reverbContent.AppendLine(key + ": " + _resultData[key]);
                AddChildNode(reverbGroup, key);
            }
            _resultData["混响参数"] = reverbContent.ToString();
            rootCalc.Nodes.Add(reverbGroup);

            // 侧链与乐器详情
            AddChildNode(rootCalc, "侧链压缩建议");
            AddChildNode(rootCalc, "乐器压缩速查表");

            // 修音与频率子节点
            var retuneGroup = new TreeNode("修音参数") { Tag = "修音参数" };
            var retuneContent = new StringBuilder();
            foreach (var key in new[] { "Retune Speed", "Flex Tune" })
            {
                if (_resultData.ContainsKey(key))
                {
                    // Same labelling rule as the overview: Retune Speed's text already includes
                    // its label.
                    if (key == "Retune Speed") retuneContent.AppendLine(_resultData[key]);
                    else retuneContent.AppendLine(key + ": " + _resultData[key]);
                }
                AddChildNode(retuneGroup, key);
            }
            _resultData["修音参数"] = retuneContent.ToString();
            rootCalc.Nodes.Add(retuneGroup);

            var toneGroup = new TreeNode("频率与音高") { Tag = "频率与音高" };
            var toneContent = new StringBuilder();
            // These entries come from UpdateFrequencyAndTone, so they reflect the latest note and
            // octave selection, not the BPM.
            foreach (var key in new[] { "当前频率", "波长", "MIDI 音符" })
            {
                if (_resultData.ContainsKey(key)) toneContent.AppendLine(key + ": " + _resultData[key]);
                AddChildNode(toneGroup, key);
            }
            _resultData["频率与音高"] = toneContent.ToString();
            rootCalc.Nodes.Add(toneGroup);

            treeResults.Nodes.Add(rootCalc);
            rootCalc.Expand(); // 默认展开计算结果节点

            // 2. 智能混音建议节点
            var rootAdvice = new TreeNode("🤖 智能混音建议")
            {
                Tag = "智能混音建议"
            };
            treeResults.Nodes.Add(rootAdvice);

            // 恢复之前的选中状态
            if (selectedTag != null)
            {
                // Setting SelectedNode raises AfterSelect, which refreshes the content box with
                // the rebuilt text. If the tag no longer exists, nothing is selected.
                var prevNode = FindNodeByTag(treeResults.Nodes, selectedTag);
                if (prevNode != null)
                {
                    treeResults.SelectedNode = prevNode;
                }
            }

            treeResults.EndUpdate();
        }

        /// <summary>
        /// The node text also serves as its tag, which is the key into _resultData.
        /// </summary>
        private void AddChildNode(TreeNode parent, string key)
        {
            var node = new TreeNode(key)
            {
                Tag = key
            };
            parent.Nodes.Add(node);
        }

        /// <summary>
        /// Searches depth-first, parents before children, and returns the first node whose tag
        /// matches, or null.
        /// </summary>
        private TreeNode? FindNodeByTag(TreeNodeCollection nodes, string tag)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Tag as string == tag) return n;
                var found = FindNodeByTag(n.Nodes, tag);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Shows the stored text for the node's tag, scrolled to the start. A node with no entry
        /// shows a prompt instead.
        /// </summary>
        private void TreeResults_AfterSelect(object? sender, TreeViewEventArgs e)
        {
            if (e.Node?.Tag is string key && _resultData.ContainsKey(key))
            {
                txtNodeContent!.Text = _resultData[key];
                txtNodeContent.SelectionStart = 0;
                txtNodeContent.ScrollToCaret();
            }
            else
            {
                txtNodeContent!.Text = "（请选择一个具体的结果节点查看详细内容）";
            }
        }

        /// <summary>
        /// Passes the selected item's full display text to the advisor as the vocal type. The fixed
        /// fallback string is used only when nothing is selected.
        /// </summary>
        private void GenerateSmartAdvice(int bpm)
        {
            string vocalType = cboVocalType!.SelectedItem?.ToString() ?? "未指定";
            var advice = SmartMixingAdvisor.GetSmartAdvice(bpm, vocalType);
            _resultData["智能混音建议"] = advice;
        }

        /// <summary>
        /// Builds the sidechain guide text, with release values as fractions of one beat. At 120
        /// BPM a beat is 500 ms, which gives 125, 250 and 375 ms.
        /// </summary>
        private void CalculateSidechainSettings(int bpm)
        {
            double beatMs = 60000.0 / bpm;
            var sb = new StringBuilder();
            sb.AppendLine("🎯 核心原理：让贝斯/合成器在底鼓敲击瞬间自动降低音量，留出空间。");
            sb.AppendLine(new string('=', 50));
            sb.AppendLine("• 启动时间 (Attack): 1ms - 5ms");
            sb.AppendLine("  [解释] 极快启动，确保在底鼓瞬态发生时立刻触发压限。");
            sb.AppendLine();

            // 动态释放时间计算
            double quarterBeatRelease = beatMs * 0.25; // 16分音符
            double eighthBeatRelease = beatMs * 0.5;  // 8分音符
            double dottedEighthRelease = beatMs * 0.75; // 附点8分

            sb.AppendLine("• 释放时间 (Release) 依据 BPM 的推荐值:");
            sb.AppendLine($"  - 轻微避让 (自然分离): {quarterBeatRelease:F0} ms (约 1/16 音符)");
            sb.AppendLine($"  - 中度律动 (流行/R&B): {eighthBeatRelease:F0} ms (约 1/8 音符)");
            sb.AppendLine($"  - 强烈泵吸 (EDM舞曲): {dottedEighthRelease:F0} ms (约 1/8 音符附点)");
            sb.AppendLine();

            sb.AppendLine("• 阈值与比率 (Threshold & Ratio):");
            // The ratio advice has three tiers: below 100 BPM, 100 to 129, and 130 and above. The
            // fastest tier pairs with the longer dotted-eighth release.
            if (bpm < 100) sb.AppendLine($"  使用 2:1 到 4:1 的平滑比率。推荐设置: 阈值压摆 2-4dB，释放 {eighthBeatRelease:F0}ms。");
            else if (bpm < 130) sb.AppendLine($"  使用 4:1 的标准比率。推荐设置: 阈值压摆 3-6dB，释放 {eighthBeatRelease:F0}ms。");
            else sb.AppendLine($"  使用 4:1 到 无穷大 的激进比率。推荐设置: 极限压摆，释放 {dottedEighthRelease:F0}ms。");

            sb.AppendLine();
            sb.AppendLine("🔧 工具推荐：");
            sb.AppendLine("  - FabFilter Pro-C2 (极其精确的外部侧链触发)");
            sb.AppendLine("  - Waves C1 Comp-sc / OneKnob Pumper");
            sb.AppendLine("  - Nicky Romero Kickstart 2 (懒人神器，基于网格触发)");

            _resultData["侧链压缩建议"] = sb.ToString();
        }

        /// <summary>
        /// Fixed text that does not depend on BPM. It is regenerated on each calculation.
        /// </summary>
        private void GenerateInstrumentCompChart()
        {
            var sb = new StringBuilder();
            sb.AppendLine("【底鼓 (Kick Drum)】");
            sb.AppendLine("• 起音(Attack): 10-30ms (留出足够的瞬态让鼓皮打击声穿透)");
            sb.AppendLine("• 释放(Release): 50-80ms (避免尾音拖沓) | 比率(Ratio): 4:1");
            sb.AppendLine("• 推荐工具: Waves SSL E-Channel / 1176 系列 / 肥波 Pro-C2 (Punch模式)");
            sb.AppendLine();

            sb.AppendLine("【军鼓 (Snare Drum)】");
            sb.AppendLine("• 起音(Attack): 3-10ms (稍微快一点控制敲击峰值)");
            sb.AppendLine("• 释放(Release): 100-150ms (让军鼓的残响自然衰减) | 比率(Ratio): 4:1 - 8:1");
            sb.AppendLine("• 推荐工具: Waves dbx 160 / API 2500");
            sb.AppendLine();

            sb.AppendLine("【贝斯 (Bass)】");
            sb.AppendLine("• 起音(Attack): 15-40ms (保留拨弦/击弦动态)");
            sb.AppendLine("• 释放(Release): 100-300ms (稳定低频能量) | 比率(Ratio): 4:1 - 8:1");
            sb.AppendLine("• 推荐工具: Waves R-Comp (Opto模式) / CLA-2A / LA-3A");
            sb.AppendLine();

            sb.AppendLine("【木吉他 / 钢琴 (Acoustic Guitar & Piano)】");
            sb.AppendLine("• 起音(Attack): 15-30ms | 释放(Release): 150-300ms | 比率(Ratio): 2:1 - 3:1");
            sb.AppendLine("• 策略: 仅做极轻微的动态控制，保留原声乐器的呼吸感。");

            _resultData["乐器压缩速查表"] = sb.ToString();
        }

        /// <summary>
        /// Fills the timing entries of _resultData; every value is a multiple of one beat. At 120
        /// BPM the beat is 500 ms.
        /// </summary>
        private void PerformCalculations(int bpm)
        {
            // Milliseconds per quarter-note beat. Both callers pass only a positive bpm.
            double beatMs = 60000.0 / bpm;
            bool toSeconds = chkUseSeconds!.Checked;

            // Each factor list gives slash-separated alternatives. At 120 BPM the release line is
            // 500 / 250 / 125 / 62 ms, because 62.5 is truncated in ms mode.
            _resultData["压缩释放时间"] = FormatResults(beatMs, new[] { 1, 0.5, 0.25, 0.125 }, toSeconds);
            _resultData["房间预延迟"] = FormatResults(beatMs, new[] { 0.125, 0.0625 }, toSeconds);
            _resultData["大堂预延迟"] = FormatResults(beatMs, new[] { 0.0625, 0.03125 }, toSeconds);
            _resultData["板式预延迟"] = FormatResults(beatMs, new[] { 0.03125, 0.015625 }, toSeconds);
            _resultData["房间混响时间"] = FormatResults(beatMs, new[] { 2.0, 1.0 }, toSeconds);
            _resultData["大堂混响时间"] = FormatResults(beatMs, new[] { 4.0, 2.0 }, toSeconds);
            _resultData["板式混响时间"] = FormatResults(beatMs, new[] { 2.0, 1.5 }, toSeconds);

            string unit = toSeconds ? "s" : "ms";
            // The table's Fmt divides by div. In seconds mode, 500 ms becomes 0.5 and is shown as
            // 0.500s.
            double div = toSeconds ? 1000.0 : 1.0;
            var table = new StringBuilder();
            table.AppendLine("       常规(Normal)  三连音(Triplet)   附点(Dotted)");
            // The triplet column is two thirds and the dotted column one and a half times the
            // normal value. At 120 BPM the 1/4 row shows 500.0ms, 333.3ms and 750.0ms.
            table.AppendLine($"1/4 :  {Fmt(beatMs, div, unit),-14} {Fmt(beatMs * 2.0/3.0, div, unit),-14} {Fmt(beatMs * 1.5, div, unit)}");
            table.AppendLine($"1/8 :  {Fmt(beatMs * 0.5, div, unit),-14} {Fmt(beatMs / 3.0, div, unit),-14} {Fmt(beatMs * 0.75, div, unit)}");
            table.AppendLine($"1/16:  {Fmt(beatMs * 0.25, div, unit),-14} {Fmt(beatMs / 6.0, div, unit),-14} {Fmt(beatMs * 0.375, div, unit)}");
            table.AppendLine($"1/32:  {Fmt(beatMs * 0.125, div, unit),-14} {Fmt(beatMs / 12.0, div, unit),-14} {Fmt(beatMs * 0.1875, div, unit)}");
            table.Append($"1/64:  {Fmt(beatMs * 0.0625, div, unit),-14} {Fmt(beatMs / 24.0, div, unit),-14} {Fmt(beatMs * 0.09375, div, unit)}");
            _resultData["延迟时间表"] = table.ToString();

            // Uses integer truncation: at 120 BPM this gives 62 - 125 ms. The text stays in ms
            // whatever the unit setting.
            _resultData["Retune Speed"] = $"Auto-Tune 建议起音: {(int)(beatMs / 8)} - {(int)(beatMs / 4)} ms";
            // Integer division of the BPM above 60 by two, floored at zero. For example, 120 BPM
            // gives 30, 61 gives 0 and 50 gives 0.
            _resultData["Flex Tune"] = Math.Max(0, (bpm - 60) / 2).ToString();
        }

        /// <summary>
        /// Formats beat multiples as slash-separated values followed by one unit. Ms values are
        /// truncated to whole numbers, and seconds keep three decimals.
        /// </summary>
        private string FormatResults(double beatMs, double[] factors, bool toSeconds)
        {
            var parts = factors.Select(f =>
            {
                double val = beatMs * f;
                return toSeconds ? (val / 1000.0).ToString("F3") : ((int)val).ToString();
            }).ToArray();
            string unit = toSeconds ? " s" : " ms";
            return string.Join(" / ", parts) + unit;
        }

        /// <summary>
        /// Its factor parameter is the unit divisor: 1 for ms, 1000 for seconds. Values below 1 get
        /// three decimals (0.25 shows as 0.250s), and larger ones get one (333.33 shows as
        /// 333.3ms).
        /// </summary>
        private string Fmt(double ms, double factor, string unit)
        {
            double val = ms / factor;
            return val < 1.0 ? $"{val:F3}{unit}" : $"{val:F1}{unit}";
        }

        /// <summary>
        /// Computes the frequency with A4 = 440 Hz equal temperament, the wavelength at 343 m/s,
        /// and the MIDI number. It then updates the labels, the result entries and the signal
        /// generator.
        /// </summary>
        private void UpdateFrequencyAndTone()
        {
            // Guards the moment before both lists are filled: filling the note list fires this
            // before any octaves exist.
            if (cboNote!.SelectedIndex == -1 || cboOctave!.SelectedIndex == -1) return;
            string? note = cboNote.SelectedItem?.ToString();
            int octave = int.Parse(cboOctave.SelectedItem?.ToString() ?? "0");
            if (note == null) return;

            string[] notesArr = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
            int noteIndex = Array.IndexOf(notesArr, note);
            // Counts semitones from A4, which is octave 4, index 9 (4 * 12 + 9 = 57). C4 gives -9,
            // and 440 * 2^(-9/12) ≈ 261.63 Hz.
            int n = ((octave * 12) + noteIndex - 57);
            double frequency = 440.0 * Math.Pow(2.0, n / 12.0);
            // MIDI numbering puts C4 at 60 and A4 at 69, so octave 0 starts at 12.
            int midiNote = ((octave + 1) * 12) + noteIndex;

            string freqStr = $"{frequency:F2} Hz";
            // Speed of sound divided by frequency, for example 343 / 440 ≈ 0.78 m.
            string waveStr = $"{343.0 / frequency:F2} m";
            string midiStr = $"{midiNote}";

            txtFrequency!.Text = freqStr;
            lblWavelength!.Text = $"声波波长: {waveStr}";
            lblMidiNote!.Text = $"MIDI 音符: {midiStr}";

            _resultData["当前频率"] = freqStr;
            _resultData["波长"] = waveStr;
            _resultData["MIDI 音符"] = midiStr;

            // The frequency is changed in place, so a tone that is already playing changes pitch
            // too.
            if (_signalGenerator != null) _signalGenerator.Frequency = frequency;
        }

        /// <summary>
        /// Toggles the tone by adding or removing the shared generator as a mixer input.
        /// _isTonePlaying mirrors whether it is currently in the mixer, and the hotkey handler
        /// relies on it.
        /// </summary>
        private void BtnPlayTone_Click(object? sender, EventArgs e)
        {
            if (_isTonePlaying)
            {
                _mixer!.RemoveMixerInput(_signalGenerator);
                btnPlayTone!.Text = "播放发生器 (Play)";
                _isTonePlaying = false;
            }
            else
            {
                _mixer!.AddMixerInput(_signalGenerator);
                btnPlayTone!.Text = "停止播放 (Stop)";
                _isTonePlaying = true;
            }
        }

        private void TrackBarVolume_Scroll(object? sender, EventArgs e)
        {
            if (_signalGenerator != null)
            {
                // The slider's 0 to 50 range maps to a gain of 0.0 to 0.5. The label shows the raw
                // slider value.
                _signalGenerator.Gain = trackBarVolume!.Value / 100.0;
                lblVolume!.Text = $"音量: {trackBarVolume.Value}%";
            }
        }

        /// <summary>
        /// Indexes follow the list order from InitializeFunFeatures. An index outside 0 to 5 leaves
        /// the type unchanged.
        /// </summary>
        private void CboWaveType_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (_signalGenerator == null) return;
            switch (cboWaveType!.SelectedIndex)
            {
                case 0: _signalGenerator.Type = SignalGeneratorType.Sin; break;
                case 1: _signalGenerator.Type = SignalGeneratorType.Square; break;
                case 2: _signalGenerator.Type = SignalGeneratorType.Triangle; break;
                case 3: _signalGenerator.Type = SignalGeneratorType.SawTooth; break;
                case 4: _signalGenerator.Type = SignalGeneratorType.White; break;
                case 5: _signalGenerator.Type = SignalGeneratorType.Pink; break;
            }
        }

        /// <summary>
        /// Registers Ctrl+H for the whole system. If registration fails, only a debug message is
        /// written and the hotkey does nothing.
        /// </summary>
        private void RegisterGlobalHotkey()
        {
            _hotkeyRegistered = RegisterHotKey(this.Handle, HOTKEY_ID, MOD_CONTROL, (int)Keys.H);
            if (!_hotkeyRegistered)
            {
                System.Diagnostics.Debug.WriteLine("Ctrl+H 热键注册失败。");
            }
        }

        protected override void WndProc(ref Message m)
        {
            // wParam carries the hotkey identifier, so only this window's Ctrl+H is handled.
            if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == HOTKEY_ID)
            {
                if (this.Visible)
                {
                    // 所见即所得：视觉消失 = 音效也停止
                    this.Hide();
                    // Hiding also stops the test tone. It reuses the button handler, which keeps
                    // the button text and the flag consistent.
                    if (_isTonePlaying) BtnPlayTone_Click(null, null);
                }
                else
                {
                    this.Show();
                    this.WindowState = FormWindowState.Normal;
                    SetForegroundWindow(this.Handle);
                }
            }
            // Base handling always runs, including for the hotkey message.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Cleanup runs only when the user closes the form; other close reasons skip it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // 先隐藏窗口，播放退出音效后释放资源
                this.Hide();
                PlaySoundEffect("exit");
                // The window is already hidden. Blocking the UI thread for a second gives the exit
                // sound time to play, since WaveOutEvent plays on its own thread.
                System.Threading.Thread.Sleep(1000);
                _pianoEngine?.Dispose();
                SavePianoSettings();
                if (_hotkeyRegistered) UnregisterHotKey(this.Handle, HOTKEY_ID);
                // The output device is disposed last, after the exit sound and the piano engine.
                _waveOutDevice?.Dispose();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Applies a dark palette. The stats label, result tree and content box get their own
        /// colours here, and ApplyThemeRecursive skips them so those colours stay.
        /// </summary>
        private void ApplyDarkTheme()
        {
            Color DarkBackground = Color.FromArgb(30, 30, 30);
            Color PanelBackground = Color.FromArgb(45, 45, 48);
            Color TextColor = Color.FromArgb(220, 220, 220);
            Color AccentColor = Color.FromArgb(0, 122, 204);

            this.BackColor = DarkBackground; this.ForeColor = TextColor;

            // 特殊样式
            lblStats!.ForeColor = Color.LightGoldenrodYellow;
            treeResults!.BackColor = Color.FromArgb(25, 25, 30);
            treeResults.ForeColor = Color.FromArgb(200, 220, 255);
            txtNodeContent!.BackColor = Color.FromArgb(25, 25, 30);
            txtNodeContent.ForeColor = Color.PaleGreen;

            foreach (Control c in this.Controls) ApplyThemeRecursive(c, DarkBackground, PanelBackground, TextColor, AccentColor);
        }

        /// <summary>
        /// Walks every control and recolours it by type; the accent colour is passed along but not
        /// applied.
        /// </summary>
        private void ApplyThemeRecursive(Control c, Color bg, Color panelBg, Color text, Color accent)
        {
            if (c != lblStats && c != treeResults && c != txtNodeContent)
            {
                c.ForeColor = text;
                if (c is TextBox tb) { tb.BackColor = Color.FromArgb(20, 20, 20); tb.BorderStyle = BorderStyle.None; }
                else if (c is Button btn) { btn.BackColor = panelBg; btn.FlatStyle = FlatStyle.Flat; btn.FlatAppearance.BorderSize = 0; btn.Cursor = Cursors.Hand; }
                else if (c is ComboBox cb) { cb.BackColor = panelBg; cb.FlatStyle = FlatStyle.Flat; }
                else if (c is TrackBar tbar) { tbar.BackColor = panelBg; }
                else if (c is SplitContainer sc) { sc.BackColor = bg; }
            }
            // Recurses into children even for the three controls it skips.
            if (c.HasChildren) foreach (Control child in c.Controls) ApplyThemeRecursive(child, bg, panelBg, text, accent);
        }

        private void btnShowCalculationDetails_Click(object? sender, EventArgs e)
        {
            MessageBox.Show(
                "1. 基础物理算法：延迟与混响时间基于 60000/BPM 公式进行时值换算。\n" +
                "2. 频率算法：基于 A4=440Hz 十二平均律转换，波长基于常温声速 343m/s。\n" +
                "3. 智能建议库：基于 Sound on Sound 等业界公认混音指南与常见效果器(Waves/FabFilter/iZotope)使用经验生成。",
                "算法说明"
            );
        }

        // =============== 钢琴模式 ===============

        private void InitializePiano()
        {
            // The piano engine shares the output mixer.
            _pianoEngine = new PianoEngine(_mixer!);

            // 填充 MIDI 输出设备
            this.cboMidiDevice!.Items.Add("内置合成 (最低延迟)");
            // Position 0 of the output list is always the built-in synth, stored as -1.
            this._midiOutDeviceIndices.Add(-1);  // 索引-1 = 内置合成
            // Only devices whose names contain one of the three substrings are listed. For
            // example, devices [A, B Wavetable] give the list [built-in, B Wavetable] with indices
            // [-1, 1].
            var devices = PianoEngine.GetMidiDeviceNames();
            for (int i = 0; i < devices.Length; i++)
            {
                // 仅列出名称含 波表 / Wavetable / GS 的设备
                if (devices[i].IndexOf("波表", StringComparison.OrdinalIgnoreCase) < 0 &&
                    devices[i].IndexOf("Wavetable", StringComparison.OrdinalIgnoreCase) < 0 &&
                    devices[i].IndexOf("GS", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                this.cboMidiDevice.Items.Add(devices[i]);
                this._midiOutDeviceIndices.Add(i);
            }
            // Selecting position 0 fires CboMidiDevice_SelectedIndexChanged, attached earlier,
            // which turns MIDI output off.
            this.cboMidiDevice.SelectedIndex = 0;

            // MIDI 输入设备
            this.cboMidiIn!.Items.Add("无 MIDI 输入");
            // The input list has a "none" entry first, so a device's index is its list position
            // minus one.
            var midiInDevices = PianoEngine.GetMidiInDeviceNames();
            foreach (var d in midiInDevices) this.cboMidiIn.Items.Add(d);
            this.cboMidiIn.SelectedIndex = 0;
            // These handlers are attached after the initial selections, so filling the lists does
            // not reach the engine. LoadPianoSettings below does fire them.
            this.cboMidiIn.SelectedIndexChanged += CboMidiIn_SelectedIndexChanged;

            // GM 乐器列表
            this.cboProgram!.Items.AddRange(GmProgramNames);
            this.cboProgram.SelectedIndex = 0;
            this.cboProgram.SelectedIndexChanged += CboProgram_SelectedIndexChanged;

            // 调性(移调)
            string[] keys = { "C", "C#/Db", "D", "D#/Eb", "E", "F", "F#/Gb", "G", "G#/Ab", "A", "A#/Bb", "B" };
            this.cboKey!.Items.AddRange(keys);
            this.cboKey.SelectedIndex = 0;
            this.cboKey.SelectedIndexChanged += CboKey_SelectedIndexChanged;

            // 旋律检测按钮
            this.btnDetectRhythm!.Click += BtnDetectRhythm_Click;

            // 定时器
            this.timerCapture!.Tick += TimerCapture_Tick;

            // Restoring selections fires the attached handlers, which apply the saved device,
            // program and key to the engine.
            LoadPianoSettings();

            // MIDI input events may arrive on another thread, so the UI work is marshalled with
            // BeginInvoke when needed.
            _pianoEngine.MidiNoteOnReceived += (note, vel) =>
            {
                string name = NoteNumberToName(note);
                if (this.InvokeRequired)
                    this.BeginInvoke(new Action(() => { UpdateNoteDisplay(name); Announce(name); RecordMidiNote(note); }));
                else { UpdateNoteDisplay(name); Announce(name); RecordMidiNote(note); }
            };
        }

        /// <summary>
        /// Maps the dropdown position to a device index. -1 switches the engine back to its
        /// built-in synth.
        /// </summary>
        private void CboMidiDevice_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (_pianoEngine == null) return;
            int sel = cboMidiDevice!.SelectedIndex;
            if (sel < 0 || sel >= _midiOutDeviceIndices.Count) return;

            int realIndex = _midiOutDeviceIndices[sel];
            if (realIndex < 0)
            {
                _pianoEngine.UseMidiOut = false;
            }
            else
            {
                _pianoEngine.SetMidiDevice(realIndex);
                _pianoEngine.UseMidiOut = true;
            }
        }

        /// <summary>
        /// Position 0 stops MIDI input; position n opens input device n - 1.
        /// </summary>
        private void CboMidiIn_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (_pianoEngine == null) return;
            int sel = this.cboMidiIn!.SelectedIndex;
            if (sel <= 0)
            {
                _pianoEngine.StopMidiInput();
            }
            else
            {
                _pianoEngine.StartMidiInput(sel - 1);
            }
        }

        /// <summary>
        /// Loads a chosen SoundFont without blocking the UI. The button is disabled while loading
        /// and re-enabled in every case.
        /// </summary>
        private async void BtnLoadSf2_Click(object? sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog
            {
                Title = "选择 SoundFont 文件",
                Filter = "SoundFont Files (*.sf2)|*.sf2|All Files (*.*)|*.*"
            };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                this.btnLoadSf2!.Enabled = false;
                this.btnLoadSf2.Text = "加载中...";
                try
                {
                    await _pianoEngine!.LoadSoundFontAsync(ofd.FileName);
                    // The path is stored only after a successful load, so saved settings name only
                    // files that loaded.
                    _lastSf2Path = ofd.FileName;
                    this.btnLoadSf2.Text = _pianoEngine.Sf2Name ?? "SF2";
                    // The program list switches to the SoundFont's presets.
                    RefreshProgramDropdown();
                    SavePianoSettings();
                    MessageBox.Show($"已加载: {_pianoEngine.Sf2Name}\n包含 {_pianoEngine.Sf2PresetList.Count} 个预设",
                        "音色库");
                }
                catch (Exception ex)
                {
                    this.btnLoadSf2.Text = "加载SF2";
                    MessageBox.Show($"SF2 加载失败: {ex.Message}", "错误");
                }
                finally
                {
                    this.btnLoadSf2.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Restores the saved SoundFont at startup. Because it is async void, LoadPianoSettings
        /// continues at once; errors are ignored and the GM list stays in place.
        /// </summary>
        private async void LoadSf2Async(string path)
        {
            try
            {
                await _pianoEngine!.LoadSoundFontAsync(path);
                this.btnLoadSf2!.Text = _pianoEngine.Sf2Name ?? "SF2";
                RefreshProgramDropdown();
            }
            catch { /* 静默失败 */ }
        }

        /// <summary>
        /// Refills the program list from the SoundFont presets or the GM names, then selects the
        /// current program again.
        /// </summary>
        private void RefreshProgramDropdown()
        {
            // The handler is detached while the list is refilled and reselected, so these changes
            // send no program changes to the engine.
            this.cboProgram!.SelectedIndexChanged -= CboProgram_SelectedIndexChanged;
            this.cboProgram.Items.Clear();

            if (_pianoEngine!.Sf2Loaded)
            {
                foreach (var p in _pianoEngine.Sf2PresetList)
                    this.cboProgram.Items.Add($"{p.Patch}: {p.Name}");
            }
            else
            {
                this.cboProgram.Items.AddRange(GmProgramNames);
            }

            // With a SoundFont the current program is found by its preset's own program number,
            // which can differ from the preset's position in the list.
            if (this.cboProgram.Items.Count > 0)
                this.cboProgram.SelectedIndex = _pianoEngine.Sf2Loaded ? this.cboProgram.Items.IndexOf(_pianoEngine.GetCurrentProgramName()) : Math.Min(_pianoEngine.CurrentProgram, this.cboProgram.Items.Count - 1);
            this.cboProgram.SelectedIndexChanged += CboProgram_SelectedIndexChanged;
        }

        private void BtnPianoMode_Click(object? sender, EventArgs e)
        {
            TogglePianoMode();
        }

        /// <summary>
        /// With a SoundFont, the list position indexes Sf2PresetList and that preset's Patch number
        /// is sent. Otherwise, the position itself is the GM program number.
        /// </summary>
        private void CboProgram_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (_pianoEngine == null || this.cboProgram!.SelectedIndex < 0) return;

            if (_pianoEngine.Sf2Loaded && this.cboProgram.SelectedIndex < _pianoEngine.Sf2PresetList.Count)
            {
                // SF2: 使用真实的 program number
                var preset = _pianoEngine.Sf2PresetList[this.cboProgram.SelectedIndex];
                _pianoEngine.SetProgram(preset.Patch);
            }
            else
            {
                _pianoEngine.SetProgram(this.cboProgram.SelectedIndex);
            }
        }

        /// <summary>
        /// Switches between the piano layout and the calculator layout. When leaving piano mode,
        /// the frequency and tone panels return only if advanced mode is on.
        /// </summary>
        private void TogglePianoMode()
        {
            _pianoModeActive = !_pianoModeActive;
            // The engine is enabled or disabled together with the form flag.
            _pianoEngine!.IsEnabled = _pianoModeActive;

            this.pianoPanel!.Visible = _pianoModeActive;
            this.inputPanel!.Visible = !_pianoModeActive;
            if (!_pianoModeActive)
            {
                this.freqPanel!.Visible = _advancedMode;
                this.tonePanel!.Visible = _advancedMode;
            }
            else
            {
                this.freqPanel!.Visible = false;
                this.tonePanel!.Visible = false;
            }
            this.splitContainer!.Visible = !_pianoModeActive;

            if (_pianoModeActive)
            {
                this.btnPianoMode!.Text = "关闭钢琴 (F8)";
                UpdatePianoOctaveDisplay();
                // If this changes the position, CboProgram_SelectedIndexChanged passes that
                // entry's program to the engine. If no SoundFont entry matches, IndexOf gives -1
                // and nothing is selected.
                this.cboProgram!.SelectedIndex = _pianoEngine.Sf2Loaded ? this.cboProgram.Items.IndexOf(_pianoEngine.GetCurrentProgramName()) : Math.Min(_pianoEngine!.CurrentProgram, Math.Max(0, this.cboProgram.Items.Count - 1));
                // Focus moves to the mode button, a visible non-TextBox control, so that
                // OnKeyDown treats letter keys as piano keys.
                this.btnPianoMode!.Focus(); // 确保键盘事件能捕获
                Announce("钢琴模式已开启");
            }
            else
            {
                this.btnPianoMode!.Text = "钢琴模式 (F8)";
                // Leaving piano mode silences any notes still sounding.
                _pianoEngine!.AllNotesOff();
                Announce("钢琴模式已关闭");
            }
        }

        /// <summary>
        /// Flips advanced mode. The panels are shown or hidden only when piano mode is off, and the
        /// new mode is saved at once.
        /// </summary>
        private void ToggleAdvancedMode()
        {
            _advancedMode = !_advancedMode;
            if (!_pianoModeActive)
            {
                this.freqPanel!.Visible = _advancedMode;
                this.tonePanel!.Visible = _advancedMode;
            }
            SetAdvancedInputControls(_advancedMode);
            Announce(_advancedMode ? "高级模式" : "基础模式");
            SavePianoSettings();
        }

        /// <summary>
        /// Shows or hides the input-row controls that belong to advanced mode.
        /// </summary>
        private void SetAdvancedInputControls(bool show)
        {
            this.btnTapTempo!.Visible = show;
            this.chkUseSeconds!.Visible = show;
            this.btnShowCalculationDetails!.Visible = show;
            this.cboVocalType!.Visible = show;
            this.lblVocalType!.Visible = show;
        }

        /// <summary>
        /// Settings file beside the executable, holding the key=value lines written by
        /// SavePianoSettings.
        /// </summary>
        private readonly string _pianoSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "piano_settings.dat");
        /// <summary>
        /// Path of the last SoundFont that loaded successfully. When empty, no SoundFont is
        /// reloaded at start.
        /// </summary>
        private string _lastSf2Path = "";

        /// <summary>
        /// Writes all piano and mode settings. It is called after SoundFont loads, after
        /// advanced-mode toggles and on user close; errors are ignored.
        /// </summary>
        private void SavePianoSettings()
        {
            try
            {
                var sb = new StringBuilder();
                // The settings are stored as key=value lines. midiOut is a position in the
                // filtered dropdown, mapped through _midiOutDeviceIndices, and not a device
                // number. program is the program number, which LoadPianoSettings selects in the GM
                // list before the SoundFont is loaded again.
                sb.AppendLine("midiOut=" + this.cboMidiDevice!.SelectedIndex);
                sb.AppendLine("midiIn=" + this.cboMidiIn!.SelectedIndex);
                sb.AppendLine("program=" + (_pianoEngine?.CurrentProgram ?? 0));
                sb.AppendLine("key=" + this.cboKey!.SelectedIndex);
                sb.AppendLine("octave=" + (_pianoEngine?.BaseOctave ?? 4));
                sb.AppendLine("advanced=" + (_advancedMode ? "1" : "0"));
                sb.AppendLine("sr=" + (_srEnabled ? "1" : "0"));
                sb.AppendLine("sf2=" + _lastSf2Path);
                File.WriteAllText(_pianoSettingsPath, sb.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Applies each saved value only if it is present, parses, and fits its list's range;
        /// anything else is skipped. A missing file leaves all defaults.
        /// </summary>
        private void LoadPianoSettings()
        {
            try
            {
                if (!File.Exists(_pianoSettingsPath)) return;
                var data = new Dictionary<string, string>();
                foreach (var line in File.ReadAllLines(_pianoSettingsPath))
                {
                    var idx = line.IndexOf('=');
                    // Splits at the first '=', so a value may itself contain '='. Lines with no
                    // key before the '=' are skipped, and a later duplicate key wins.
                    if (idx > 0) data[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
                }

                if (data.ContainsKey("midiOut") && int.TryParse(data["midiOut"], out int mo) &&
                    mo >= 0 && mo < cboMidiDevice!.Items.Count)
                    cboMidiDevice.SelectedIndex = mo;

                if (data.ContainsKey("midiIn") && int.TryParse(data["midiIn"], out int mi) &&
                    mi >= 0 && mi < cboMidiIn!.Items.Count)
                    cboMidiIn.SelectedIndex = mi;

                if (data.ContainsKey("program") && int.TryParse(data["program"], out int prog) &&
                    prog >= 0 && prog < cboProgram!.Items.Count)
                    cboProgram.SelectedIndex = prog;

                if (data.ContainsKey("key") && int.TryParse(data["key"], out int k) &&
                    k >= 0 && k < cboKey!.Items.Count)
                    cboKey.SelectedIndex = k;

                // The octave goes to the engine without a range check here.
                if (data.ContainsKey("octave") && int.TryParse(data["octave"], out int oc) && _pianoEngine != null)
                    _pianoEngine.BaseOctave = oc;

                if (data.ContainsKey("advanced") && data["advanced"] == "1")
                { _advancedMode = true; this.freqPanel!.Visible = true; this.tonePanel!.Visible = true; SetAdvancedInputControls(true); }

                if (data.ContainsKey("sr") && data["sr"] == "1") _srEnabled = true;

                // The SoundFont is reloaded only when the saved file still exists.
                if (data.ContainsKey("sf2") && !string.IsNullOrEmpty(data["sf2"]) && File.Exists(data["sf2"]))
                {
                    _lastSf2Path = data["sf2"];
                    LoadSf2Async(_lastSf2Path);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows the engine's base octave as a C note, for example C4.
        /// </summary>
        private void UpdatePianoOctaveDisplay()
        {
            if (_pianoEngine != null) this.lblPianoOctave!.Text = $"八度: C{_pianoEngine.BaseOctave}";
        }

        /// <summary>
        /// Selects the program-list position equal to the engine's program number.
        /// </summary>
        private void UpdateProgramDisplay()
        {
            if (_pianoEngine != null && this.cboProgram != null)
                this.cboProgram.SelectedIndex = _pianoEngine.CurrentProgram;
        }

        private void UpdateNoteDisplay(string noteName)
        {
            if (this.lblNoteDisplay != null)
                this.lblNoteDisplay.Text = $"♪ {noteName}";
        }

        /// <summary>MIDI 音符号转音名</summary>
        private static string NoteNumberToName(int midiNote)
        {
            string[] names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
            // Worked example: 60 / 12 - 1 = 4 and 60 % 12 = 0, so 60 gives C4, and 69 gives A4.
            int octave = midiNote / 12 - 1;
            return $"{names[midiNote % 12]}{octave}";
        }

        // --- 调性检测 ---

        private void CboKey_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (_pianoEngine == null || this.cboKey!.SelectedIndex < 0) return;
            // The list position 0 to 11 becomes the transpose value, with C as 0.
            _pianoEngine.Transpose = this.cboKey.SelectedIndex;
        }

        /// <summary>
        /// Records external MIDI notes only during a capture, like the keyboard notes in OnKeyDown.
        /// </summary>
        private void RecordMidiNote(int midiNote)
        {
            if (_rhythmAnalyzer.IsCapturing)
                _rhythmAnalyzer.RecordNote(midiNote);
        }

        /// <summary>
        /// Starts or stops key detection. While capturing, the timer checks for a timeout and shows
        /// the note count every 500 ms.
        /// </summary>
        private void BtnDetectRhythm_Click(object? sender, EventArgs e)
        {
            if (_rhythmAnalyzer.IsCapturing)
            {
                _rhythmAnalyzer.StopCapture();
                timerCapture!.Stop();
                ShowRhythmResult();
            }
            else
            {
                _rhythmAnalyzer.StartCapture();
                this.btnDetectRhythm!.Text = "■ 停止检测";
                timerCapture!.Start();
                Announce("调性检测已开始，请跟随音乐弹奏主旋律");
            }
        }

        private void TimerCapture_Tick(object? sender, EventArgs e)
        {
            // A timeout ends the capture the same way pressing stop does.
            if (_rhythmAnalyzer.CheckTimeout())
            {
                timerCapture!.Stop();
                ShowRhythmResult();
            }
            else
            {
                this.btnDetectRhythm!.Text = $"■ 采集中({_rhythmAnalyzer.NoteCount})";
            }
        }

        /// <summary>
        /// Resets the button text and analyses the captured notes. The result is announced only
        /// when a key was found.
        /// </summary>
        private void ShowRhythmResult()
        {
            this.btnDetectRhythm!.Text = "🎵 调性检测";
            var result = _rhythmAnalyzer.Analyze();

            // 播报检测结果
            if (result.Key != null)
                Announce($"检测结果: {result.Key} {result.Mode}");

            MessageBox.Show(result.Summary, "调性检测结果");
        }

        /// <summary>屏幕阅读器播报 — 通过 UI 自动化通知发送</summary>
        private void Announce(string text, bool force = false)
        {
            // force lets the on/off message itself be heard even when announcements are turned
            // off.
            if (!_srEnabled && !force) return;
            try
            {
                // Raises a UI Automation notification for screen readers; ImportantMostRecent lets
                // a newer message replace pending ones. Any failure is ignored.
                this.AccessibilityObject.RaiseAutomationNotification(
                    System.Windows.Forms.Automation.AutomationNotificationKind.ActionCompleted,
                    System.Windows.Forms.Automation.AutomationNotificationProcessing.ImportantMostRecent,
                    text);
            }
            catch { }
        }

        // --- 界面控件 ---
        private System.ComponentModel.IContainer? components = null;
        /// <summary>
        /// All controls are created in InitializeComponent. The null-forgiving uses elsewhere rely
        /// on it having run.
        /// </summary>
        private Panel? inputPanel;
        private Label? lblBPM;
        private TextBox? txtBPM;
        private Button? btnCalculate;
        private Button? btnTapTempo;
        private CheckBox? chkUseSeconds;
        private Button? btnShowCalculationDetails;
        private Label? lblVocalType;
        private ComboBox? cboVocalType;
        private Label? lblStats;
        private Panel? freqPanel;
        private Label? lblFreqTitle;
        private ComboBox? cboNote;
        private ComboBox? cboOctave;
        private TextBox? txtFrequency;
        private Label? lblWavelength;
        private Label? lblMidiNote;
        private Panel? tonePanel;
        private Label? lblToneTitle;
        private ComboBox? cboWaveType;
        private Button? btnPlayTone;
        private TrackBar? trackBarVolume;
        private Label? lblVolume;
        private Button? btnPianoMode;
        private Panel? pianoPanel;
        private Label? lblPianoHint;
        private ComboBox? cboMidiDevice;
        private Button? btnLoadSf2;
        private ComboBox? cboProgram;
        private Label? lblPianoOctave;
        private ComboBox? cboMidiIn;
        private Label? lblNoteDisplay;
        private ComboBox? cboKey;
        private Button? btnDetectRhythm;
        private System.Windows.Forms.Timer? timerCapture;
        private SplitContainer? splitContainer;
        private TreeView? treeResults;
        private TextBox? txtNodeContent;
        private ToolTip? toolTip1;

        /// <summary>
        /// Disposes components, which holds the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The last added Top-docked panel sits highest, so the order down the
        /// form is inputPanel, then the frequency, tone and piano panels, and the split container
        /// fills the rest. The piano button sits at a fixed spot over the input row, the volume
        /// slider runs from 0 to 50 starting at 10, and the capture timer ticks every 500 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.inputPanel = new Panel();
            this.lblBPM = new Label();
            this.txtBPM = new TextBox();
            this.btnTapTempo = new Button();
            this.btnCalculate = new Button();
            this.chkUseSeconds = new CheckBox();
            this.btnShowCalculationDetails = new Button();
            this.lblVocalType = new Label();
            this.cboVocalType = new ComboBox();
            this.lblStats = new Label();
            this.freqPanel = new Panel();
            this.lblFreqTitle = new Label();
            this.cboNote = new ComboBox();
            this.cboOctave = new ComboBox();
            this.txtFrequency = new TextBox();
            this.lblWavelength = new Label();
            this.lblMidiNote = new Label();
            this.tonePanel = new Panel();
            this.cboWaveType = new ComboBox();
            this.lblToneTitle = new Label();
            this.btnPlayTone = new Button();
            this.trackBarVolume = new TrackBar();
            this.lblVolume = new Label();
            this.btnPianoMode = new Button();
            this.pianoPanel = new Panel();
            this.lblPianoHint = new Label();
            this.cboMidiDevice = new ComboBox();
            this.btnLoadSf2 = new Button();
            this.cboProgram = new ComboBox();
            this.lblPianoOctave = new Label();
            this.cboMidiIn = new ComboBox();
            this.lblNoteDisplay = new Label();
            this.cboKey = new ComboBox();
            this.btnDetectRhythm = new Button();
            this.timerCapture = new System.Windows.Forms.Timer();
            this.splitContainer = new SplitContainer();
            this.treeResults = new TreeView();
            this.txtNodeContent = new TextBox();
            this.toolTip1 = new ToolTip(this.components);
            this.inputPanel.SuspendLayout();
            this.freqPanel.SuspendLayout();
            this.tonePanel.SuspendLayout();
            this.pianoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.trackBarVolume).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // inputPanel
            // 
            this.inputPanel.Controls.Add(this.lblStats);
            this.inputPanel.Controls.Add(this.lblVocalType);
            this.inputPanel.Controls.Add(this.cboVocalType);
            this.inputPanel.Controls.Add(this.txtBPM);
            this.inputPanel.Controls.Add(this.btnTapTempo);
            this.inputPanel.Controls.Add(this.btnCalculate);
            this.inputPanel.Controls.Add(this.chkUseSeconds);
            this.inputPanel.Controls.Add(this.btnShowCalculationDetails);
            this.inputPanel.Controls.Add(this.lblBPM);
            this.inputPanel.Dock = DockStyle.Top;
            this.inputPanel.Location = new Point(0, 0);
            this.inputPanel.Name = "inputPanel";
            this.inputPanel.Size = new Size(984, 100);
            this.inputPanel.TabIndex = 0;
            // 
            // lblBPM
            // 
            this.lblBPM.AutoSize = true;
            this.lblBPM.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Bold);
            this.lblBPM.Location = new Point(10, 8);
            this.lblBPM.Name = "lblBPM";
            this.lblBPM.TabIndex = 999;
            this.lblBPM.Text = "BPM:";
            // 
            // txtBPM
            // 
            this.txtBPM.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold);
            this.txtBPM.Location = new Point(60, 3);
            this.txtBPM.Name = "txtBPM";
            this.txtBPM.Size = new Size(100, 35);
            this.txtBPM.TabIndex = 1;
            this.txtBPM.TextAlign = HorizontalAlignment.Center;
            this.txtBPM.AccessibleName = "BPM 输入框";
            this.txtBPM.BorderStyle = BorderStyle.None;
            // 
            // btnTapTempo
            // 
            this.btnTapTempo.FlatStyle = FlatStyle.Flat;
            this.btnTapTempo.FlatAppearance.BorderSize = 0;
            this.btnTapTempo.Location = new Point(170, 3);
            this.btnTapTempo.Name = "btnTapTempo";
            this.btnTapTempo.Size = new Size(70, 35);
            this.btnTapTempo.TabIndex = 2;
            this.btnTapTempo.Text = "TAP 测速";
            this.btnTapTempo.Click += new EventHandler(this.btnTapTempo_Click);
            // 
            // btnCalculate
            // 
            this.btnCalculate.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Bold);
            this.btnCalculate.FlatStyle = FlatStyle.Flat;
            this.btnCalculate.FlatAppearance.BorderSize = 0;
            this.btnCalculate.Location = new Point(250, 3);
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new Size(160, 35);
            this.btnCalculate.TabIndex = 3;
            this.btnCalculate.Text = "开始计算 (Enter)";
            this.btnCalculate.Click += new EventHandler(this.btnCalculate_Click);
            // 
            // chkUseSeconds
            // 
            this.chkUseSeconds.AutoSize = true;
            this.chkUseSeconds.Location = new Point(420, 12);
            this.chkUseSeconds.Name = "chkUseSeconds";
            this.chkUseSeconds.TabIndex = 4;
            this.chkUseSeconds.Text = "显示单位：秒 (Ctrl+U)";
            // 
            // btnShowCalculationDetails
            // 
            this.btnShowCalculationDetails.FlatStyle = FlatStyle.Flat;
            this.btnShowCalculationDetails.FlatAppearance.BorderSize = 0;
            this.btnShowCalculationDetails.Location = new Point(10, 45);
            this.btnShowCalculationDetails.Name = "btnShowCalculationDetails";
            this.btnShowCalculationDetails.Size = new Size(80, 23);
            this.btnShowCalculationDetails.TabIndex = 5;
            this.btnShowCalculationDetails.Text = "算法说明";
            this.btnShowCalculationDetails.Click += new EventHandler(this.btnShowCalculationDetails_Click);
            // 
            // lblVocalType
            // 
            this.lblVocalType.AutoSize = true;
            this.lblVocalType.Location = new Point(100, 49);
            this.lblVocalType.Name = "lblVocalType";
            this.lblVocalType.TabIndex = 999;
            this.lblVocalType.Text = "人声类型:";
            // 
            // cboVocalType
            // 
            this.cboVocalType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboVocalType.FlatStyle = FlatStyle.Flat;
            this.cboVocalType.Location = new Point(165, 45);
            this.cboVocalType.Name = "cboVocalType";
            this.cboVocalType.Size = new Size(200, 21);
            this.cboVocalType.TabIndex = 6;
            this.cboVocalType.AccessibleName = "人声类型选择";
            // 
            // lblStats
            // 
            this.lblStats.AutoSize = true;
            this.lblStats.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Italic);
            this.lblStats.Location = new Point(10, 76);
            this.lblStats.Name = "lblStats";
            this.lblStats.TabIndex = 999;
            this.lblStats.Text = "⏱️ 记录时光：读取数据中...";
            // 
            // freqPanel
            // 
            this.freqPanel.Controls.Add(this.lblFreqTitle);
            this.freqPanel.Controls.Add(this.cboNote);
            this.freqPanel.Controls.Add(this.cboOctave);
            this.freqPanel.Controls.Add(this.txtFrequency);
            this.freqPanel.Controls.Add(this.lblWavelength);
            this.freqPanel.Controls.Add(this.lblMidiNote);
            this.freqPanel.Dock = DockStyle.Top;
            this.freqPanel.Location = new Point(0, 100);
            this.freqPanel.Name = "freqPanel";
            this.freqPanel.Size = new Size(984, 30);
            this.freqPanel.TabIndex = 1;
            // 
            // lblFreqTitle
            // 
            this.lblFreqTitle.AutoSize = true;
            this.lblFreqTitle.Location = new Point(10, 7);
            this.lblFreqTitle.Name = "lblFreqTitle";
            this.lblFreqTitle.TabIndex = 999;
            this.lblFreqTitle.Text = "音高:";
            // 
            // cboNote
            // 
            this.cboNote.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboNote.FlatStyle = FlatStyle.Flat;
            this.cboNote.Location = new Point(45, 3);
            this.cboNote.Name = "cboNote";
            this.cboNote.Size = new Size(50, 21);
            this.cboNote.TabIndex = 7;
            this.cboNote.AccessibleName = "音名选择";
            // 
            // cboOctave
            // 
            this.cboOctave.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboOctave.FlatStyle = FlatStyle.Flat;
            this.cboOctave.Location = new Point(100, 3);
            this.cboOctave.Name = "cboOctave";
            this.cboOctave.Size = new Size(40, 21);
            this.cboOctave.TabIndex = 8;
            this.cboOctave.AccessibleName = "八度选择";
            // 
            // txtFrequency
            // 
            this.txtFrequency.AccessibleName = "计算出的频率 (Hz)";
            this.txtFrequency.Location = new Point(150, 4);
            this.txtFrequency.Name = "txtFrequency";
            this.txtFrequency.ReadOnly = true;
            this.txtFrequency.Size = new Size(100, 20);
            this.txtFrequency.TabIndex = 9;
            this.txtFrequency.BorderStyle = BorderStyle.None;
            // 
            // lblWavelength
            // 
            this.lblWavelength.AutoSize = true;
            this.lblWavelength.Location = new Point(260, 7);
            this.lblWavelength.Name = "lblWavelength";
            this.lblWavelength.TabIndex = 999;
            this.lblWavelength.Text = "波长: -";
            // 
            // lblMidiNote
            // 
            this.lblMidiNote.AutoSize = true;
            this.lblMidiNote.Location = new Point(380, 7);
            this.lblMidiNote.Name = "lblMidiNote";
            this.lblMidiNote.TabIndex = 999;
            this.lblMidiNote.Text = "MIDI: -";
            // 
            // tonePanel
            // 
            this.tonePanel.Controls.Add(this.lblToneTitle);
            this.tonePanel.Controls.Add(this.cboWaveType);
            this.tonePanel.Controls.Add(this.btnPlayTone);
            this.tonePanel.Controls.Add(this.trackBarVolume);
            this.tonePanel.Controls.Add(this.lblVolume);
            this.tonePanel.Dock = DockStyle.Top;
            this.tonePanel.Location = new Point(0, 130);
            this.tonePanel.Name = "tonePanel";
            this.tonePanel.Size = new Size(984, 35);
            this.tonePanel.TabIndex = 2;
            // 
            // lblToneTitle
            // 
            this.lblToneTitle.AutoSize = true;
            this.lblToneTitle.Location = new Point(10, 10);
            this.lblToneTitle.Name = "lblToneTitle";
            this.lblToneTitle.TabIndex = 999;
            this.lblToneTitle.Text = "波形:";
            // 
            // cboWaveType
            // 
            this.cboWaveType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboWaveType.FlatStyle = FlatStyle.Flat;
            this.cboWaveType.Location = new Point(45, 5);
            this.cboWaveType.Name = "cboWaveType";
            this.cboWaveType.Size = new Size(150, 21);
            this.cboWaveType.TabIndex = 10;
            // 
            // btnPlayTone
            // 
            this.btnPlayTone.FlatStyle = FlatStyle.Flat;
            this.btnPlayTone.FlatAppearance.BorderSize = 0;
            this.btnPlayTone.Location = new Point(205, 3);
            this.btnPlayTone.Name = "btnPlayTone";
            this.btnPlayTone.Size = new Size(130, 28);
            this.btnPlayTone.TabIndex = 11;
            this.btnPlayTone.Text = "播放发生器 (Play)";
            // 
            // trackBarVolume
            // 
            this.trackBarVolume.Location = new Point(345, 3);
            this.trackBarVolume.Maximum = 50;
            this.trackBarVolume.Name = "trackBarVolume";
            this.trackBarVolume.Size = new Size(130, 45);
            this.trackBarVolume.TabIndex = 12;
            this.trackBarVolume.TickStyle = TickStyle.None;
            this.trackBarVolume.Value = 10;
            this.trackBarVolume.AccessibleName = "测试音音量";
            // 
            // lblVolume
            // 
            this.lblVolume.AutoSize = true;
            this.lblVolume.Location = new Point(480, 10);
            this.lblVolume.Name = "lblVolume";
            this.lblVolume.TabIndex = 999;
            this.lblVolume.Text = "音量: 10%";
            // 
            // btnPianoMode
            // 
            this.btnPianoMode.FlatStyle = FlatStyle.Flat;
            this.btnPianoMode.FlatAppearance.BorderSize = 0;
            this.btnPianoMode.Location = new Point(793, 1);
            this.btnPianoMode.Name = "btnPianoMode";
            this.btnPianoMode.Size = new Size(110, 24);
            this.btnPianoMode.TabIndex = 15;
            this.btnPianoMode.Text = "钢琴模式 (F8)";
            this.btnPianoMode.AccessibleName = "切换钢琴键盘模式";
            // 
            // pianoPanel
            // 
            this.pianoPanel.Controls.Add(this.lblPianoHint);
            this.pianoPanel.Controls.Add(this.cboMidiDevice);
            this.pianoPanel.Controls.Add(this.btnLoadSf2);
            this.pianoPanel.Controls.Add(this.cboMidiIn);
            this.pianoPanel.Controls.Add(this.cboProgram);
            this.pianoPanel.Controls.Add(this.lblPianoOctave);
            this.pianoPanel.Controls.Add(this.cboKey);
            this.pianoPanel.Controls.Add(this.btnDetectRhythm);
            this.pianoPanel.Controls.Add(this.lblNoteDisplay);
            this.pianoPanel.Dock = DockStyle.Top;
            this.pianoPanel.Location = new Point(0, 165);
            this.pianoPanel.Name = "pianoPanel";
            this.pianoPanel.Size = new Size(984, 60);
            this.pianoPanel.TabIndex = 4;
            this.pianoPanel.Visible = false;
            // 
            // lblPianoHint
            // 
            this.lblPianoHint.AutoSize = true;
            this.lblPianoHint.Location = new Point(6, 7);
            this.lblPianoHint.Name = "lblPianoHint";
            this.lblPianoHint.TabIndex = 999;
            this.lblPianoHint.Text = "🎹 Z-M/Q-P 弹奏 · PgUp/Dn 八度 · Alt+V 播报";
            // 
            // cboMidiDevice
            // 
            this.cboMidiDevice.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboMidiDevice.FlatStyle = FlatStyle.Flat;
            this.cboMidiDevice.Location = new Point(370, 3);
            this.cboMidiDevice.Name = "cboMidiDevice";
            this.cboMidiDevice.Size = new Size(155, 21);
            this.cboMidiDevice.TabIndex = 16;
            this.cboMidiDevice.AccessibleName = "输出设备";
            // 
            // btnLoadSf2
            // 
            this.btnLoadSf2.FlatStyle = FlatStyle.Flat;
            this.btnLoadSf2.FlatAppearance.BorderSize = 0;
            this.btnLoadSf2.Location = new Point(530, 1);
            this.btnLoadSf2.Name = "btnLoadSf2";
            this.btnLoadSf2.Size = new Size(80, 24);
            this.btnLoadSf2.TabIndex = 17;
            this.btnLoadSf2.Text = "🎻 加载SF2";
            this.btnLoadSf2.AccessibleName = "加载 SoundFont 音色库";
            // 
            // cboMidiIn
            // 
            this.cboMidiIn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboMidiIn.FlatStyle = FlatStyle.Flat;
            this.cboMidiIn.Location = new Point(615, 3);
            this.cboMidiIn.Name = "cboMidiIn";
            this.cboMidiIn.Size = new Size(170, 21);
            this.cboMidiIn.TabIndex = 19;
            this.cboMidiIn.AccessibleName = "MIDI 输入设备";
            // 
            // cboProgram
            // 
            this.cboProgram.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboProgram.FlatStyle = FlatStyle.Flat;
            this.cboProgram.Location = new Point(6, 32);
            this.cboProgram.Name = "cboProgram";
            this.cboProgram.Size = new Size(260, 21);
            this.cboProgram.TabIndex = 18;
            this.cboProgram.AccessibleName = "音色选择";
            // 
            // lblPianoOctave
            // 
            this.lblPianoOctave.AutoSize = true;
            this.lblPianoOctave.Location = new Point(275, 36);
            this.lblPianoOctave.Name = "lblPianoOctave";
            this.lblPianoOctave.TabIndex = 999;
            this.lblPianoOctave.Text = "八度: C4";
            // 
            // lblNoteDisplay
            // 
            this.lblNoteDisplay.AutoSize = true;
            this.lblNoteDisplay.Font = new Font(this.Font.FontFamily, 11F, FontStyle.Bold);
            this.lblNoteDisplay.ForeColor = Color.FromArgb(80, 200, 120);
            this.lblNoteDisplay.Location = new Point(350, 33);
            this.lblNoteDisplay.Name = "lblNoteDisplay";
            this.lblNoteDisplay.TabIndex = 999;
            this.lblNoteDisplay.Text = "♪";
            // 
            // cboKey
            // 
            this.cboKey.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboKey.FlatStyle = FlatStyle.Flat;
            this.cboKey.Location = new Point(420, 32);
            this.cboKey.Name = "cboKey";
            this.cboKey.Size = new Size(70, 21);
            this.cboKey.TabIndex = 20;
            this.cboKey.AccessibleName = "移调 Key 选择";
            // 
            // btnDetectRhythm
            // 
            this.btnDetectRhythm.FlatStyle = FlatStyle.Flat;
            this.btnDetectRhythm.FlatAppearance.BorderSize = 0;
            this.btnDetectRhythm.Location = new Point(500, 30);
            this.btnDetectRhythm.Name = "btnDetectRhythm";
            this.btnDetectRhythm.Size = new Size(100, 24);
            this.btnDetectRhythm.TabIndex = 21;
            this.btnDetectRhythm.Text = "🎵 调性检测";
            this.btnDetectRhythm.AccessibleName = "开始调性检测";
            // 
            // timerCapture
            // 
            this.timerCapture.Interval = 500;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Location = new Point(0, 165);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.SplitterDistance = 320;
            this.splitContainer.TabIndex = 3;
            this.splitContainer.BorderStyle = BorderStyle.None;
            // 
            // treeResults
            // 
            this.treeResults.Dock = DockStyle.Fill;
            this.treeResults.Name = "treeResults";
            this.treeResults.TabIndex = 13;
            this.treeResults.BorderStyle = BorderStyle.None;
            this.treeResults.AccessibleName = "计算结果树状视图";
            this.treeResults.HideSelection = false;
            this.treeResults.Font = new Font("Microsoft YaHei UI", 10F);
            this.splitContainer.Panel1.Controls.Add(this.treeResults);
            // 
            // txtNodeContent
            // 
            this.txtNodeContent.Dock = DockStyle.Fill;
            this.txtNodeContent.Multiline = true;
            this.txtNodeContent.ReadOnly = true;
            this.txtNodeContent.ScrollBars = ScrollBars.Vertical;
            this.txtNodeContent.Name = "txtNodeContent";
            this.txtNodeContent.TabIndex = 14;
            this.txtNodeContent.BorderStyle = BorderStyle.None;
            this.txtNodeContent.AccessibleName = "选中节点的详细内容";
            this.txtNodeContent.Font = new Font("Microsoft YaHei UI", 10F);
            this.txtNodeContent.Text = "请输入 BPM 并点击「开始计算」，然后在左侧树中选择节点查看详细内容。";
            this.splitContainer.Panel2.Controls.Add(this.txtNodeContent);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(984, 661);
            this.Controls.Add(this.btnPianoMode);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.pianoPanel);
            this.Controls.Add(this.tonePanel);
            this.Controls.Add(this.freqPanel);
            this.Controls.Add(this.inputPanel);
            this.Name = "Form1";
            this.Text = "混音助手";
            this.inputPanel.ResumeLayout(false);
            this.inputPanel.PerformLayout();
            this.freqPanel.ResumeLayout(false);
            this.freqPanel.PerformLayout();
            this.tonePanel.ResumeLayout(false);
            this.tonePanel.PerformLayout();
            this.pianoPanel.ResumeLayout(false);
            this.pianoPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.trackBarVolume).EndInit();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
