using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioCalculatorApp
{
    /// <summary>
    /// 调性检测：采集弹奏的音符（电脑键盘或 MIDI 键盘），
    /// 用 Krumhansl–Schmuckler 算法判断大小调。
    /// 音级直方图 → 与 Krumhansl–Kessler 大调/小调模板在 12 个主音上的相关系数 → 取最大者
    /// </summary>
    public class RhythmAnalyzer
    {
        // ---- Krumhansl–Kessler 调性模板（从主音起的 12 个音级） ----
        private static readonly double[] MajorProfile = { 6.35, 2.23, 3.48, 2.33, 4.38, 4.09, 2.52, 5.19, 2.39, 3.66, 2.29, 2.88 };
        private static readonly double[] MinorProfile = { 6.33, 2.68, 3.52, 5.38, 2.60, 3.53, 2.54, 4.75, 3.98, 2.69, 3.34, 3.17 };
        private static readonly string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        #region 采集参数
        /// <summary>Fewer notes than this give no key.</summary>
        public const int MinNotes = 6;
        /// <summary>A pause this long after the first note ends the capture.</summary>
        public const int PauseTimeoutMs = 4000;
        /// <summary>No capture runs longer than this.</summary>
        public const int MaxCaptureMs = 60000;
        #endregion

        private readonly List<int> _notes = new List<int>();
        private DateTime _captureStart;
        private DateTime _lastNoteTime;

        #region 属性
        public bool IsCapturing { get; private set; }
        public int NoteCount => _notes.Count;
        #endregion

        #region 采集控制
        /// <summary>开始新的采集（丢弃之前的音符）</summary>
        public void StartCapture()
        {
            _notes.Clear();
            _captureStart = _lastNoteTime = DateTime.Now;
            IsCapturing = true;
        }

        /// <summary>停止采集</summary>
        public void StopCapture() { IsCapturing = false; }

        /// <summary>记录一个弹奏的音符（仅在采集中）</summary>
        public void RecordNote(int midiNote)
        {
            if (!IsCapturing) return;
            _notes.Add(midiNote);
            _lastNoteTime = DateTime.Now;
        }

        /// <summary>
        /// Called on every timer tick. Ends the capture and returns true once the playing has
        /// paused for PauseTimeoutMs after the first note, or the capture has run MaxCaptureMs.
        /// </summary>
        public bool CheckTimeout()
        {
            if (!IsCapturing) return false;
            var now = DateTime.Now;
            bool paused = _notes.Count > 0 && (now - _lastNoteTime).TotalMilliseconds >= PauseTimeoutMs;
            bool tooLong = (now - _captureStart).TotalMilliseconds >= MaxCaptureMs;
            if (paused || tooLong) StopCapture();
            return paused || tooLong;
        }
        #endregion

        #region 调性分析
        /// <summary>Krumhansl–Schmuckler 调性分析</summary>
        public (string? Key, string? Mode, string Summary) Analyze()
        {
            if (_notes.Count < MinNotes)
                return (null, null, $"采集到的音符太少（{_notes.Count} 个），至少需要 {MinNotes} 个音符才能判断调性。\n请多弹奏一段主旋律后再试。");

            // 音级直方图：每个音符在 C..B 的 12 个音级上计一次
            var histogram = new double[12];
            foreach (int note in _notes) histogram[note % 12]++;

            int bestTonic = 0;
            bool bestMajor = true;
            double best = double.MinValue;
            for (int tonic = 0; tonic < 12; tonic++)
            {
                // Rotating the profile puts its first entry on the tonic's pitch class.
                double major = Correlate(histogram, MajorProfile, tonic);
                double minor = Correlate(histogram, MinorProfile, tonic);
                if (major > best) { best = major; bestTonic = tonic; bestMajor = true; }
                if (minor > best) { best = minor; bestTonic = tonic; bestMajor = false; }
            }

            string key = NoteNames[bestTonic];
            string mode = bestMajor ? "大调" : "小调";
            string confidence = best >= 0.8 ? "高" : best >= 0.6 ? "中" : "低";
            string summary = $"检测结果：{key} {mode}\n" +
                             $"可信度：{confidence}（相关系数 {best:F2}）\n" +
                             $"共采集 {_notes.Count} 个音符，{histogram.Count(c => c > 0)} 个不同音级。";
            return (key, mode, summary);
        }

        /// <summary>Pearson correlation of the histogram with the profile rotated to the tonic.</summary>
        private static double Correlate(double[] histogram, double[] profile, int tonic)
        {
            double meanH = histogram.Average(), meanP = profile.Average();
            double cov = 0, varH = 0, varP = 0;
            for (int pc = 0; pc < 12; pc++)
            {
                double h = histogram[pc] - meanH;
                double p = profile[(pc - tonic + 12) % 12] - meanP;
                cov += h * p;
                varH += h * h;
                varP += p * p;
            }
            // A flat histogram (every pitch class equally often) correlates with nothing.
            return varH == 0 ? 0 : cov / Math.Sqrt(varH * varP);
        }
        #endregion
    }
}
