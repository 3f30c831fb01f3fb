/*
 * Turns computer-keyboard presses and external MIDI input into notes, and sends each note to one
 * of three back ends chosen when it plays. A MIDI output device is used when UseMidiOut is set and
 * a device is open; otherwise a loaded SoundFont synthesizer feeds the shared mixer; otherwise a
 * simple additive voice is added to the mixer. NoteOn and NoteOff track held keys, so a key sounds
 * once and releases the note it started. AllNotesOff clears every back end, and it runs before
 * octave, transpose, device and SoundFont changes so no note is left hanging. One lock guards the
 * SoundFont synthesizer, and the mixer input that renders it takes the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NAudio.Midi;

namespace AudioCalculatorApp
{
    /// <summary>
    /// 虚拟钢琴引擎：支持 QWERTY 键盘和外部 MIDI 键盘演奏。
    /// MIDI 输出 → 送到任意已安装的 MIDI 合成器（GS Wavetable Synth 等）
    /// SF2 加载 → 用 MeltySynth 内置合成，高品质音色只需一个 .sf2 文件
    /// 内置合成 → 兜底方案
    /// </summary>
    public class PianoEngine : IDisposable
    {
        // ---- 琴键 → MIDI 音符偏移（相对当前八度 C） ----
        private static readonly Dictionary<Keys, (int Semi, int OctOff)> KeyMap = new Dictionary<Keys, (int, int)>
        {
            // 低八度 白键
            { Keys.Z, (0,-1) }, { Keys.X, (2,-1) }, { Keys.C, (4,-1) }, { Keys.V, (5,-1) },
            { Keys.B, (7,-1) }, { Keys.N, (9,-1) }, { Keys.M, (11,-1) },
            { Keys.Oemcomma, (12,-1) }, { Keys.OemPeriod, (14,-1) },

            // 低八度 黑键
            { Keys.S, (1,-1) }, { Keys.D, (3,-1) }, { Keys.G, (6,-1) },
            { Keys.H, (8,-1) }, { Keys.J, (10,-1) },

            // 当前八度 白键
            { Keys.Q, (0,0) }, { Keys.W, (2,0) }, { Keys.E, (4,0) }, { Keys.R, (5,0) },

            // 当前八度 白键（续）
            { Keys.T, (7,0) }, { Keys.Y, (9,0) }, { Keys.U, (11,0) }, { Keys.I, (12,0) },
            { Keys.O, (14,0) }, { Keys.P, (16,0) },

            // 当前八度 黑键
            { Keys.D2, (1,0) }, { Keys.D3, (3,0) }, { Keys.D5, (6,0) },
            { Keys.D6, (8,0) }, { Keys.D7, (10,0) },

            // 高八度 黑键
            { Keys.D9, (13,0) }, { Keys.D0, (15,0) },
        };
        #region MIDI 输出
        /// <summary>
        /// Zero-based channel. MeltySynth calls use it as is, while NAudio's MidiMessage helpers
        /// take 1-based channels, hence the "+ 1" wherever messages are built.
        /// </summary>
        private int _midiChannel = 0;
        /// <summary>
        /// The flag alone does not route notes: every branch also needs an open _midiOut, or it
        /// falls through to the SoundFont or built-in synth.
        /// </summary>
        private bool _useMidiOut = false;
        #endregion

        /// <summary>
        /// Raised from the MIDI input handler after the note has gone to the active back end; the
        /// arguments are the note number and the incoming velocity.
        /// </summary>
        public event Action<int, int> MidiNoteOnReceived;
        public event Action<int> MidiNoteOffReceived;

        #region 核心组件
        private readonly MixingSampleProvider _mixer;
        private MidiOut _midiOut;
        private MidiIn _midiIn;
        /// <summary>
        /// Built-in voices started from the computer keyboard, keyed by key so a repeated key-down
        /// does not stack voices.
        /// </summary>
        private readonly Dictionary<Keys, PianoVoice> _activeVoicesDict = new Dictionary<Keys, PianoVoice>();
        /// <summary>
        /// Note numbers actually sent for held keys on the MIDI-out and SoundFont paths, so a
        /// release stops the same number that was started.
        /// </summary>
        private readonly Dictionary<Keys, int> _activeMidiNotes = new Dictionary<Keys, int>();
        /// <summary>
        /// Built-in voices started by external MIDI input. It is locked because the MIDI input
        /// handler and AllNotesOff both change it.
        /// </summary>
        private readonly Dictionary<int, PianoVoice> _midiInVoices = new Dictionary<int, PianoVoice>();
        private bool _isEnabled = false;
        private bool _disposed = false;
        #endregion

        #region SF2 合成器
        private MeltySynth.SoundFont _soundFont;
        private MeltySynth.Synthesizer _synthesizer;
        private MeltySynthProvider _synthProvider;
        /// <summary>
        /// Guards the synthesizer fields and every synthesizer call, including Render on the audio
        /// side.
        /// </summary>
        private readonly object _synthLock = new object();
        /// <summary>
        /// Sorted by bank, then patch, once a SoundFont loads; cleared on unload.
        /// </summary>
        private List<(string Name, int Bank, int Patch)> _sf2Presets = new List<(string, int, int)>();
        #endregion

        #region 属性
        /// <summary>
        /// Turning the engine off silences everything; NoteOn and MIDI input are ignored while it
        /// is false, but NoteOff is not.
        /// </summary>
        public bool IsEnabled { get => _isEnabled; set { _isEnabled = value; if (!value) AllNotesOff(); } }
        /// <summary>
        /// Clamped to 1..7, so OctaveUp at 7 or OctaveDown at 1 has no effect.
        /// </summary>
        public int BaseOctave { get => _baseOctave; set => _baseOctave = Math.Max(1, Math.Min(7, value)); }
        /// <summary>
        /// Used only for computer-keyboard notes; MIDI input keeps its own velocity.
        /// </summary>
        public int Velocity { get => _velocity; set => _velocity = Math.Max(1, Math.Min(127, value)); }
        /// <summary>
        /// Held notes are silenced first, then the value is clamped to -11..11 semitones.
        /// </summary>
        public int Transpose { get => _transpose; set { AllNotesOff(); _transpose = Math.Max(-11, Math.Min(11, value)); } }
        public int CurrentProgram { get => _currentProgram; }
        /// <summary>
        /// Notes are released before the switch because NoteOff picks its branch from the current
        /// flag, so a note started on the old back end would otherwise never be stopped.
        /// </summary>
        public bool UseMidiOut { get => _useMidiOut; set { AllNotesOff(); _useMidiOut = value; } }
        public bool Sf2Loaded => _soundFont != null;
        public string Sf2Name { get; private set; }
        public IReadOnlyList<(string Name, int Bank, int Patch)> Sf2PresetList => _sf2Presets;
        #endregion

        private int _baseOctave = 4;
        private int _velocity = 100;
        private int _currentProgram = 0;
        private int _transpose = 0;

        /// <summary>
        /// Every input added to this mixer is stereo IEEE float at the mixer's sample rate, so the
        /// mixer must use that format.
        /// </summary>
        public PianoEngine(MixingSampleProvider mixer)
        {
            _mixer = mixer;
        }

        /// <summary>
        /// Safe to call twice. The steps run in order: held notes are silenced while the devices
        /// and synth still exist, input is closed so no new notes arrive, the synth is detached,
        /// and the output device is closed last.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            AllNotesOff();
            StopMidiInput();
            RemoveSynthProvider();
            _midiOut?.Dispose();
        }


        #region MIDI 输出设备
        /// <summary>获取所有 MIDI 输出设备名称</summary>
        public static string[] GetMidiDeviceNames()
        {
            // Names come in device-index order, so an array position can be passed straight to
            // SetMidiDevice.
            var list = new List<string>();
            for (int i = 0; i < MidiOut.NumberOfDevices; i++)
                list.Add(MidiOut.DeviceInfo(i).ProductName);
            return list.ToArray();
        }

        /// <summary>打开指定 MIDI 输出设备，-1 关闭</summary>
        public void SetMidiDevice(int index)
        {
            // The old device is silenced before it is closed. Any index out of range, such as -1,
            // leaves no output device, and notes fall through to the SoundFont or built-in synth.
            AllNotesOff();
            _midiOut?.Dispose();
            _midiOut = null;

            if (index >= 0 && index < MidiOut.NumberOfDevices)
            {
                try
                {
                    _midiOut = new MidiOut(index);
                    // A new device starts on the currently selected instrument.
                    SendProgramChange();
                }
                catch (Exception ex)
                {
                    // On failure _midiOut stays null and the other back ends are used.
                    System.Diagnostics.Debug.WriteLine("MIDI 输出设备打开失败: " + ex.Message);
                }
            }
        }

        private void SendProgramChange()
        {
            if (_midiOut == null) return;
            try { _midiOut.Send(MidiMessage.ChangePatch(_currentProgram, _midiChannel + 1).RawData); }
            catch { }
        }
        #endregion

        #region MIDI 输入设备
        /// <summary>获取所有MIDI输入设备名称</summary>
        public static string[] GetMidiInDeviceNames()
        {
            var list = new List<string>();
            for (int i = 0; i < MidiIn.NumberOfDevices; i++)
                list.Add(MidiIn.DeviceInfo(i).ProductName);
            return list.ToArray();
        }

        /// <summary>开始接收指定MIDI输入设备的信息</summary>
        public void StartMidiInput(int deviceIndex)
        {
            // The previous device is always closed first; an invalid index just leaves input
            // stopped.
            StopMidiInput();
            if (deviceIndex < 0 || deviceIndex >= MidiIn.NumberOfDevices) return;
            try
            {
                _midiIn = new MidiIn(deviceIndex);
                // Handlers are attached before Start so no early message is missed.
                _midiIn.MessageReceived += OnMidiInMessageReceived;
                _midiIn.ErrorReceived += (s, e) => System.Diagnostics.Debug.WriteLine("MIDI In Error: " + e.ToString());
                _midiIn.Start();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("MIDI 输入设备打开失败: " + ex.Message);
                _midiIn = null;
            }
        }

        /// <summary>停止接收MIDI输入信息</summary>
        public void StopMidiInput()
        {
            if (_midiIn != null)
            {
                try { _midiIn.Stop(); } catch { }
                try { _midiIn.Dispose(); } catch { }
                _midiIn = null;
            }
        }

        private void OnMidiInMessageReceived(object sender, MidiInMessageEventArgs e)
        {
            // While disabled, every message is dropped, note-offs included.
            if (!_isEnabled) return; // 钢琴模式未开启，忽略

            var msg = e.MidiEvent;
            if (msg == null) return;

            // 处理音符开启 (Note On)
            if (msg is NoteOnEvent noteOn)
            {
                if (noteOn.Velocity > 0)
                {
                    HandleMidiNoteOn(noteOn.NoteNumber, noteOn.Velocity);
                    MidiNoteOnReceived?.Invoke(noteOn.NoteNumber, noteOn.Velocity);
                }
                else
                {
                    HandleMidiNoteOff(noteOn.NoteNumber); // Velocity 0 的 Note On 视作 Note Off
                    MidiNoteOffReceived?.Invoke(noteOn.NoteNumber);
                }
            }
            // 处理音符关闭 (Note Off)
            else if (msg is NoteEvent noteOff && msg.CommandCode == MidiCommandCode.NoteOff)
            {
                // NAudio's NoteOnEvent derives from NoteEvent, which is why note-on is tested
                // first and note-off needs the command-code check.
                HandleMidiNoteOff(noteOff.NoteNumber);
                MidiNoteOffReceived?.Invoke(noteOff.NoteNumber);
            }
        }

        /// <summary>
        /// Notes from an external MIDI keyboard are not recorded in the per-key maps. Built-in
        /// voices are kept by note number in _midiInVoices, so a note-off or AllNotesOff releases
        /// them; AllNotesOff reaches SF2 notes through NoteOffAll.
        /// </summary>
        private void HandleMidiNoteOn(int note, int velocity)
        {
            if (_useMidiOut && _midiOut != null)
            {
                try { _midiOut.Send(MidiMessage.StartNote(note, velocity, _midiChannel + 1).RawData); } catch { }
            }
            else if (_synthesizer != null)
            {
                // The field is checked again inside the lock because UnloadSoundFont can clear it
                // between the outer test and the lock.
                lock (_synthLock) { _synthesizer?.NoteOn(_midiChannel, note, velocity); }
            }
            else
            {
                // Each MIDI note-on adds a new voice, kept by note number until its note-off
                // releases it. A repeated note-on releases the voice it replaces.
                int sr = _mixer.WaveFormat.SampleRate;
                // Equal-tempered pitch from A4 = 440 Hz at note 69; for example, note 60 gives
                // 440·2^(-9/12) ≈ 261.63 Hz.
                double freq = 440.0 * Math.Pow(2, (note - 69) / 12.0);
                var voice = new PianoVoice(freq, velocity, sr);
                lock (_midiInVoices)
                {
                    if (_midiInVoices.TryGetValue(note, out var old)) old.Release();
                    _midiInVoices[note] = voice;
                }
                // Added outside the lock. Once its release ends, the voice returns fewer samples
                // than asked for, which ends it as a mixer input.
                _mixer.AddMixerInput(voice);
            }
        }

        private void HandleMidiNoteOff(int note)
        {
            if (_useMidiOut && _midiOut != null)
            {
                try { _midiOut.Send(MidiMessage.StopNote(note, 0, _midiChannel + 1).RawData); } catch { }
            }
            else if (_synthesizer != null)
            {
                lock (_synthLock) { _synthesizer?.NoteOff(_midiChannel, note); }
            }
            else
            {
                lock (_midiInVoices)
                {
                    // A note-off with no matching voice is ignored.
                    if (_midiInVoices.TryGetValue(note, out var voice)) { voice.Release(); _midiInVoices.Remove(note); }
                }
            }
        }
        #endregion


        #region 音色控制
        /// <summary>切换乐器音色 (0-127)</summary>
        public void SetProgram(int program)
        {
            // Clamped to 0..127, so ProgramUp at 127 and ProgramDown at 0 leave the program
            // unchanged.
            _currentProgram = Math.Max(0, Math.Min(127, program));
            if (_midiOut != null) SendProgramChange();
            lock (_synthLock)
            {
                if (_synthesizer != null)
                {
                    // 0xC0 is the MIDI program-change command; the first data byte carries the
                    // program number.
                    _synthesizer.ProcessMidiMessage(_midiChannel, 0xC0, _currentProgram, 0);
                }
            }
        }

        /// <summary>下一个音色</summary>
        public void ProgramUp() { SetProgram(_currentProgram + 1); }

        /// <summary>上一个音色</summary>
        public void ProgramDown() { SetProgram(_currentProgram - 1); }

        /// <summary>获取当前音色名称（SF2 有则显示名称，否则显示 MIDI 编号）</summary>
        public string GetCurrentProgramName()
        {
            if (_sf2Presets.Count > 0)
            {
                // Only bank 0 presets match. When nothing matches, the default tuple has a null
                // Name, and the number alone is returned.
                var preset = _sf2Presets.FirstOrDefault(p => p.Bank == 0 && p.Patch == _currentProgram);
                if (preset.Name != null) return $"{preset.Patch}: {preset.Name}";
            }
            return _currentProgram.ToString();
        }

        /// <summary>八度上移</summary>
        public void OctaveUp()
        {
            // Notes are silenced before the octave moves so no held key keeps sounding at the old
            // pitch.
            AllNotesOff();
            BaseOctave++;
        }

        /// <summary>八度下移</summary>
        public void OctaveDown()
        {
            AllNotesOff();
            BaseOctave--;
        }
        #endregion

        #region 内部逻辑
        private int KeyToMidiNote(Keys key)
        {
            // Returns -1 for keys with no piano mapping.
            if (!KeyMap.TryGetValue(key, out var info)) return -1;
            // The octave is counted so that MIDI 60 is C4. With BaseOctave 4 and transpose 0, Q
            // (0,0) gives (4+0+1)·12+0 = 60, and Z (0,-1) gives 48.
            int note = (_baseOctave + info.OctOff + 1) * 12 + info.Semi + _transpose;
            return (note >= 0 && note <= 127) ? note : -1;
        }

        /// <summary>公开的键到MIDI音符转换</summary>
        public int KeyToMidiNotePublic(Keys key) => KeyToMidiNote(key);

        public bool NoteOn(Keys key)
        {
            // Returns false when disabled or when the key maps to no playable note. Returns true
            // when the key was handled, including a repeat of a held key.
            if (!_isEnabled) return false;
            int note = KeyToMidiNote(key);
            if (note < 0) return false;

            if (_useMidiOut && _midiOut != null)
            {
                // An auto-repeated key-down while the key is held returns true without restarting
                // the note.
                if (_activeMidiNotes.ContainsKey(key)) return true;
                _activeMidiNotes[key] = note;
                try { _midiOut.Send(MidiMessage.StartNote(note, _velocity, _midiChannel + 1).RawData); }
                catch { }
            }
            else if (_synthesizer != null)
            {
                // Check, record and NoteOn happen under one lock so the synthesizer cannot be
                // swapped out between them.
                lock (_synthLock)
                {
                    if (_activeMidiNotes.ContainsKey(key)) return true;
                    _activeMidiNotes[key] = note;
                    _synthesizer.NoteOn(_midiChannel, note, _velocity);
                }
            }
            else
            {
                // Keyed by key, so a held key never gets a second voice.
                if (_activeVoicesDict.ContainsKey(key)) return true;
                int sr = _mixer.WaveFormat.SampleRate;
                double freq = 440.0 * Math.Pow(2, (note - 69) / 12.0);
                var voice = new PianoVoice(freq, _velocity, sr);
                _activeVoicesDict[key] = voice;
                _mixer.AddMixerInput(voice);
            }

            return true;
        }

        public bool NoteOff(Keys key)
        {
            // The branch follows the current back end, not the one that started the note; this is
            // why UseMidiOut and SetMidiDevice call AllNotesOff before switching.
            if (_useMidiOut && _midiOut != null)
            {
                if (!_activeMidiNotes.ContainsKey(key)) return false;
                int note = _activeMidiNotes[key];
                _activeMidiNotes.Remove(key);
                try { _midiOut.Send(MidiMessage.StopNote(note, 0, _midiChannel + 1).RawData); }
                catch { }
                return true;
            }
            else if (_synthesizer != null)
            {
                lock (_synthLock)
                {
                    if (!_activeMidiNotes.ContainsKey(key)) return false;
                    int note = _activeMidiNotes[key];
                    _activeMidiNotes.Remove(key);
                    _synthesizer.NoteOff(_midiChannel, note);
                }
                return true;
            }
            else
            {
                if (!_activeVoicesDict.ContainsKey(key)) return false;
                // Release only starts the fade-out; the voice stays in the mixer until the fade
                // ends.
                _activeVoicesDict[key].Release();
                _activeVoicesDict.Remove(key);
                return true;
            }
        }

        /// <summary>释放所有音符</summary>
        public void AllNotesOff()
        {
            // MIDI 输出
            foreach (var kv in _activeMidiNotes.ToArray())
            {
                // Stops are sent to the open device, if any, for every tracked note, whichever
                // back end recorded it.
                try { _midiOut?.Send(MidiMessage.StopNote(kv.Value, 0, _midiChannel + 1).RawData); }
                catch { }
            }

            // SF2 合成器
            lock (_synthLock)
            {
                // Passing true stops the channel's sounds at once instead of letting them fade.
                if (_synthesizer != null) _synthesizer.NoteOffAll(_midiChannel, true);
            }

            // Cleared only after both loops, since the MIDI-out and SoundFont paths share this
            // map.
            _activeMidiNotes.Clear();

            // 内置合成
            foreach (var kv in _activeVoicesDict.ToArray()) kv.Value.Release();
            _activeVoicesDict.Clear();
            lock (_midiInVoices)
            {
                // Locked because the MIDI input handler fills this map.
                foreach (var voice in _midiInVoices.Values) voice.Release();
                _midiInVoices.Clear();
            }
        }

        /// <summary>判断按键是否属于钢琴键位</summary>
        public static bool IsPianoKey(Keys key) => KeyMap.ContainsKey(key);

        /// <summary>获取琴键对应的音符名称</summary>
        public string GetNoteName(Keys key)
        {
            int note = KeyToMidiNote(key);
            if (note < 0) return null;
            string[] names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
            // Octave numbers match KeyToMidiNote, with 60 as C4; for example, note 61 gives "C#4".
            return $"{names[note % 12]}{note / 12 - 1}";
        }
        #endregion

        #region SF2 加载
        /// <summary>异步加载 SoundFont (.sf2) 文件</summary>
        public async Task<bool> LoadSoundFontAsync(string path)
        {
            try
            {
                // File parsing, synthesizer setup and preset listing run on a pool thread; the
                // engine's fields are only changed after the await.
                var (sf, synth, presets, name) = await Task.Run(() =>
                {
                    var s = new MeltySynth.SoundFont(path);
                    var settings = new MeltySynth.SynthesizerSettings(_mixer.WaveFormat.SampleRate);
                    var synthesizer = new MeltySynth.Synthesizer(s, settings);

                    var presetLst = new List<(string Name, int Bank, int Patch)>();
                    foreach (var p in s.Presets)
                    {
                        presetLst.Add((p.Name, p.BankNumber, p.PatchNumber));
                    }
                    presetLst.Sort((a, b) => a.Bank != b.Bank ? a.Bank.CompareTo(b.Bank) : a.Patch.CompareTo(b.Patch));

                    return (s, synthesizer, presetLst, Path.GetFileName(path));
                });

                // Notes on the old synthesizer are silenced before it is replaced.
                AllNotesOff();

                lock (_synthLock)
                {
                    // The old output is removed before the new one is added, so only one
                    // synthesizer feeds the mix.
                    RemoveSynthProvider();
                    _soundFont = sf;
                    _synthesizer = synth;
                    _sf2Presets = presets;
                    Sf2Name = name;
                    // The new font starts on the already selected program.
                    _synthesizer.ProcessMidiMessage(_midiChannel, 0xC0, _currentProgram, 0);
                    // The provider shares _synthLock, so rendering and note calls never overlap.
                    _synthProvider = new MeltySynthProvider(_synthesizer, _mixer.WaveFormat.SampleRate, _synthLock);
                    _mixer.AddMixerInput(_synthProvider);
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"SF2 加载失败: {ex.Message}");
                // Errors are rethrown, so callers get true or an exception, never false.
                throw;
            }
        }

        /// <summary>卸载 SoundFont</summary>
        public void UnloadSoundFont()
        {
            // Runs before the fields are cleared so NoteOffAll still reaches the synthesizer.
            AllNotesOff();
            lock (_synthLock)
            {
                RemoveSynthProvider();
                _soundFont = null;
                _synthesizer = null;
                // After unloading, GetCurrentProgramName falls back to plain numbers.
                _sf2Presets.Clear();
                Sf2Name = null;
            }
        }

        private void RemoveSynthProvider()
        {
            if (_synthProvider != null)
            {
                try { _mixer.RemoveMixerInput(_synthProvider); } catch { }
                _synthProvider = null;
            }
        }
        #endregion

        #region 内置合成（兜底方案）
        /// <summary>
        /// A single built-in note: a sum of decaying harmonics shaped by an
        /// attack-decay-sustain-release envelope, written as identical left and right samples.
        /// </summary>
        private class PianoVoice : ISampleProvider
        {
            private readonly int _sampleRate;
            private readonly double _frequency;
            private readonly float _velocityGain;
            private double _phase;
            private long _samplePos;
            private bool _released;
            private readonly int _attackSamples;
            private readonly int _decaySamples;
            private readonly float _sustainLevel;
            private readonly int _releaseSamples;
            private long _releaseStart;
            private bool _finished;

            public WaveFormat WaveFormat { get; }
            public bool IsFinished => _finished;

            public PianoVoice(double frequency, int velocity, int sampleRate)
            {
                _sampleRate = sampleRate;
                _frequency = frequency;
                // Linear velocity gain; velocity 100 gives about 0.787.
                _velocityGain = velocity / 127.0f;
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, 2);
                // At 44100 Hz the attack is 220 samples, the decay 17640 and the release 6615.
                _attackSamples = sampleRate * 5 / 1000; // 5ms 起音
                _decaySamples = sampleRate * 400 / 1000; // 400ms 衰减
                _sustainLevel = 0.25f; // 持续电平
                _releaseSamples = sampleRate * 150 / 1000; // 150ms 释放
            }

            public void Release()
            {
                // Only the first call counts; the fade is timed from the sample position at that
                // moment.
                if (!_released) { _released = true; _releaseStart = _samplePos; }
            }

            public int Read(float[] buffer, int offset, int count)
            {
                if (_finished) return 0;
                // Count is in samples and each stereo frame takes two, so an odd last sample is
                // left unwritten.
                int frames = count / 2;
                int written = 0;
                for (int i = 0; i < frames; i++)
                {
                    float env = GetEnvelope();
                    // Once the release ends, the loop stops early and Read returns a short count,
                    // or 0 on later calls.
                    if (_finished) break;
                    // The 0.3 factor leaves headroom when several voices and harmonics add up in
                    // the mixer.
                    float s = SynthSample() * env * _velocityGain * 0.3f;
                    buffer[offset + written++] = s;
                    buffer[offset + written++] = s;
                    _samplePos++;
                }
                return written;
            }

            private float GetEnvelope()
            {
                if (_released)
                {
                    long e = _samplePos - _releaseStart;
                    if (e >= _releaseSamples) { _finished = true; return 0; }
                    // The linear fade multiplies the envelope level at the current position, so a
                    // release during decay keeps decaying as it fades.
                    return GetADSLevel() * (1f - e / (float)_releaseSamples);
                }
                return GetADSLevel();
            }

            private float GetADSLevel()
            {
                if (_samplePos < _attackSamples) return _samplePos / (float)_attackSamples;
                long a = _samplePos - _attackSamples;
                // Linear drop from 1 to the 0.25 sustain level; halfway through the decay the
                // level is 1 − 0.75·0.5 = 0.625.
                if (a < _decaySamples) return 1f - (1f - _sustainLevel) * (a / (float)_decaySamples);
                return _sustainLevel;
            }

            private float SynthSample()
            {
                float res = 0;
                // Relative amplitudes of the first eight harmonics, fundamental first.
                double[] harm = { 1.0, .6, .35, .2, .12, .08, .05, .03 };
                for (int h = 0; h < harm.Length; h++)
                {
                    double freq = _frequency * (h + 1);
                    // Harmonics rise with h, so the first one above half the sample rate ends the
                    // loop, and none of those can alias.
                    if (freq > _sampleRate / 2.0) break;
                    // Harmonic h+1 decays as e^(−t(h+1)/2) with t in seconds; the fundamental
                    // falls to e^(−1) after two seconds, and higher partials die faster.
                    double decay = Math.Exp(-_samplePos*(h + 1) * 0.5 / _sampleRate);
                    // _phase counts samples, so the sine argument is 2π·f·t.
                    res += (float)(harm[h] * decay * Math.Sin(2 * Math.PI * freq * _phase / _sampleRate));
                }
                _phase++;
                return res;
            }
        }
        #endregion

        #region MeltySynth SF2 ISampleProvider 适配
        /// <summary>
        /// Adapts the SoundFont synthesizer to a mixer input by rendering separate left and right
        /// buffers and interleaving them.
        /// </summary>
        private class MeltySynthProvider : ISampleProvider
        {
            private readonly MeltySynth.Synthesizer _synth;
            private readonly object _lock;
            public WaveFormat WaveFormat { get; }

            public MeltySynthProvider(MeltySynth.Synthesizer synth, int sampleRate, object lockObj)
            {
                _synth = synth;
                _lock = lockObj;
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, 2);
            }

            public int Read(float[] buffer, int offset, int count)
            {
                int frames = count / 2;
                // Fresh buffers sized to the requested frame count are made on each call.
                float[] left = new float[frames];
                float[] right = new float[frames];

                lock (_lock)
                {
                    // Held under the engine's _synthLock so notes, program changes and swaps never
                    // run during a render.
                    _synth.Render(left, right);
                }

                int pos = 0;
                for (int i = 0; i < frames; i++)
                {
                    buffer[offset + pos++] = left[i];
                    buffer[offset + pos++] = right[i];
                }

                // For an even count the full count is returned, so the mixer keeps this input
                // until RemoveSynthProvider detaches it.
                return pos;
            }
        }
        #endregion
    }
}
