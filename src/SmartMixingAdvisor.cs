/*
 * Builds a long Chinese-language mixing and vocal-processing guide as a single string from a tempo
 * in beats per minute and a free-text vocal description. The one static method keeps no state
 * between calls. It first derives note lengths and reverb and delay times from the tempo. It then
 * appends a tempo section chosen by range tests and a vocal section chosen by substring matches on
 * the description. Seven fixed reference sections follow, and only a few lines in sections 4 and 5
 * insert the tempo-derived values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AudioCalculatorApp
{
    /// <summary>
    /// BPM 智能混音路由及人声特征指导引擎
    /// </summary>
    public static class SmartMixingAdvisor
    {
        /// <summary>
        /// Takes bpm as a whole number and vocalType as a description, and returns the full guide
        /// with every line ended by Environment.NewLine. bpm is only ever used as the divisor of
        /// 60000.0, so the arithmetic is in double: a bpm of 0 gives positive infinity instead of
        /// an exception and falls into the lowest tempo band, and negative values take that band
        /// too. vocalType must be non-null, because the first vocal test calls Contains on it. The
        /// output order is fixed: section 1 depends on tempo, section 2 on voice, and sections 3–9
        /// are always appended.
        /// </summary>
        public static string GetSmartAdvice(int bpm, string vocalType)
        {
            // All output goes into this one local builder and is converted once at the end.
            // Section order is simply append order, so moving a block moves it in the output and
            // can break the cross-references written inside the text, such as step 8 pointing back
            // to section 1.
            var sb = new StringBuilder();
            // Length of one beat in milliseconds, the base of every tempo-derived value below. The
            // double literal forces floating division: 120 bpm gives 500 ms and 90 bpm gives
            // 666.67 ms, where integer division would have truncated to 666.
            double beatMs = 60000.0 / bpm;
            // These are fixed fractions and multiples of one beat, and the printed labels further
            // down rely on these exact ratios. At 120 bpm they come to 250 (beat/2), 125 (beat/4),
            // 62.5 (beat/8), 375 (note8Ms × 1.5) and 750 (beat × 1.5) ms.
            double note8Ms = beatMs / 2.0;
            // The sixteenth note is printed only in the two fastest tempo bands, as their short
            // delay time.
            double note16Ms = beatMs / 4.0;
            // The thirty-second note is not printed directly; it only feeds the rounded pre-delay
            // value below.
            double note32Ms = beatMs / 8.0;
            double noteDotted8Ms = note8Ms * 1.5;
            // The dotted quarter is printed only in the slowest band, as its ping-pong delay time;
            // it stays unrounded here and is rounded where it is printed.
            double noteDotted4Ms = beatMs * 1.5;

            // Pre-delay is a thirty-second note rounded to one decimal. Math.Round with a digit
            // count rounds exact midpoints to the even digit by default, so 120 bpm gives 62.5 ms
            // and 128 bpm (58.59375 ms) gives 58.6 ms. Lines that later halve this value halve the
            // already rounded figure and round again.
            double preDelayMs = Math.Round(note32Ms, 1);
            // Length of a four-beat bar in seconds, rounded to two decimals: 120 bpm gives 2000
            // ms, so 2.0 s, and 70 bpm gives 3428.57 ms, so 3.43 s. It is printed as bar length
            // and reverb decay in the 60–74 band, and as the long reverb decay in section 4.
            double barSec = Math.Round((beatMs * 4) / 1000.0, 2);
            // Two beats in seconds, the reverb decay most branches recommend. At 120 bpm it is 1.0
            // s, at 128 bpm 0.9375 rounds to 0.94 s, and at 90 bpm it is 1.33 s. The tempo bands,
            // several vocal branches and section 4's main reverb all print this same variable.
            double halfSec = Math.Round((beatMs * 2) / 1000.0, 2);
            // Eight beats in seconds, printed only in the below-60 band as the hall reverb tail.
            // At 50 bpm that is 1200 ms × 8 = 9.6 s.
            double slowRevTail = Math.Round((beatMs * 8) / 1000.0, 2);
            
            // Haas-effect offset, one thirty-second of a beat rounded to one decimal and used only
            // in section 5. At 120 bpm, 500 / 32 = 15.625, which rounds to 15.6 ms.
            double stereoMs = Math.Round(beatMs / 32.0, 1);
            // These two clamps keep the printed offset inside the 1–30 ms window that section 5's
            // text states. The lower bound only takes effect at extreme tempos: at 2000 bpm, 30 /
            // 32 = 0.94 rounds to 0.9 and is raised to 1 ms. A negative bpm produces a negative
            // offset, which also ends here at 1.
            if (stereoMs < 1) stereoMs = 1;
            // The upper bound applies at about 62 bpm and below. At 62 bpm, 967.7 / 32 rounds to
            // 30.2 and is cut to 30 ms, and 40 bpm (46.9) is cut to 30 too, while 63 bpm passes
            // through as 29.8 ms. The infinite value from a zero bpm is also capped to 30 here.
            if (stereoMs > 30) stereoMs = 30;

            // Section 1 is the only tempo-dependent section. Each of the seven bands below prints
            // a style line, a loudness-target line, a groove line, at least one value computed
            // above, and a numbered pitfall list. Step 8 of section 4 tells the reader to look up
            // the loudness target here, so every band needs to keep its target line.
            sb.AppendLine("【1. 律动特征、空间计算与易错点警告】");

            // Bands are half-open ranges tested in ascending order, so each integer matches
            // exactly one: below 60, 60–74, 75–99, 100–124, 125–149, 150–174, and 175 or more in
            // the final else. Each else-if repeats a lower bound already implied by the failed
            // test before it. Moving a boundary therefore means editing both the band's own upper
            // test and the next band's lower test.
            if (bpm < 60)
            {
                sb.AppendLine("曲风定位：Ambient / Drone / 极慢板 / 冥想音乐 / 电影配乐慢场景。");
                // Loudness targets fall in magnitude as the bands get faster, from -14 to -18 LUFS
                // here down to -4 to -6 LUFS in the last band. They are fixed text and do not vary
                // with the exact bpm inside a band.
                sb.AppendLine("母带目标：-14 到 -18 LUFS (极度宽广的动态范围，保留每一丝呼吸感)。");
                sb.AppendLine("律动特征：节奏感几乎消融于空间之中，听众感知的不是“拍子”而是“气氛场”。");
                // At 50 bpm this band prints a 4.8 s bar (1200 ms × 4), a 9.6 s reverb tail and a
                // 150 ms pre-delay (1200 / 8).
                sb.AppendLine($"空间计算：此极慢速度下，1小节长达 {barSec} 秒，空间感是绝对的主角。");
                // slowRevTail is printed only here, so changing its multiplier affects only this
                // band.
                sb.AppendLine($"   - 推荐 Hall/Cathedral 类混响，衰减时间可设为 {slowRevTail} 秒甚至更长。");
                sb.AppendLine($"   - 预延迟设为 {preDelayMs}ms，允许原始信号的瞬态清晰呈现后再融入空间。");
                sb.AppendLine("   - 延迟效果推荐使用带有大量反馈（Feedback 60-80%）的 Ping-Pong Delay，");
                // Rounded inline to one decimal: at 50 bpm, 1200 × 1.5 = 1800 ms, and at 55 bpm,
                // 1090.9 × 1.5 = 1636.4 ms.
                sb.AppendLine($"     时间同步至 {Math.Round(noteDotted4Ms, 1)}ms（附点四分音符），营造漂浮感。");
                sb.AppendLine("音色塑造：");
                sb.AppendLine("   - Pad 类合成器可大量使用 Chorus + Phaser 增加运动感。");
                sb.AppendLine("   - 原声乐器（如大提琴、笛子）适合搭配 Convolution Reverb（卷积混响），");
                sb.AppendLine("     使用真实空间采样（教堂、音乐厅）获得极度逼真的声学空间感。");
                sb.AppendLine("易错点：");
                sb.AppendLine("   1. 低频堆积灾难：极长的混响尾音会在低频区域持续叠加，");
                sb.AppendLine("      务必在混响返回轨上放置 EQ，切除 200Hz 以下频段。");
                sb.AppendLine("   2. 相位问题：多层叠加的 Pad 和长混响尾极易造成相位抵消，");
                sb.AppendLine("      请使用相位关联表 (Phase Correlation Meter) 监控，确保始终为正值。");
                sb.AppendLine("   3. 不要在氛围音乐中追求“响度”。过度的 Limiter 压缩会完全摧毁");
                sb.AppendLine("      这类音乐赖以生存的动态呼吸感。");
            }
            else if (bpm >= 60 && bpm < 75)
            {
                sb.AppendLine("曲风定位：Slow Ballad / Orchestral / Jazz Ballad / 慢板抒情 / 管弦乐 / 电影配乐。");
                sb.AppendLine("母带目标：-12 到 -14 LUFS (保留充足动态范围，让情感起伏自然流淌)。");
                sb.AppendLine("律动特征：节奏缓慢悠长，每一拍都有充分的“呼吸空间”。");
                // barSec serves both as the bar length here and as the recommended decay on the
                // next line, so at 70 bpm both read 3.43 s.
                sb.AppendLine($"空间计算：此速度下空间感至关重要。1小节 = {barSec} 秒。");
                sb.AppendLine($"   - 推荐 Hall 混响衰减时间 {barSec} 秒左右。");
                // At 70 bpm the pre-delay is 857.14 / 8 = 107.14, printed as 107.1 ms.
                sb.AppendLine($"   - 预延迟严格设为 {preDelayMs}ms，确保干声瞬态优先到达听众耳朵。");
                // Dotted eighth at 70 bpm: 857.14 / 2 × 1.5 = 642.86, printed as 642.9 ms.
                sb.AppendLine($"   - 延迟效果推荐 {Math.Round(noteDotted8Ms, 1)}ms（附点八分音符）的 Tape Delay，");
                sb.AppendLine("     带有轻微的磁带饱和（Tape Saturation）和颤动（Wow & Flutter）。");
                sb.AppendLine("   - 对于管弦乐编制：透明度 (Transparency) 是关键。尽量使用同一个卷积混响");
                sb.AppendLine("     空间采样发送给所有乐器，营造“同一厅堂”的真实感。");
                sb.AppendLine("动态处理：");
                sb.AppendLine("   - 管弦乐：优先使用音量自动化（Volume Automation）而非压缩器。");
                sb.AppendLine("     弦乐群的渐强渐弱 (cresc./decresc.) 是音乐表现力的核心，压缩器会毁掉它。");
                sb.AppendLine("   - 爵士乐队：鼓组几乎不压缩或极轻压缩 (1.5:1)，保持 Brush/Ride 的微妙细节。");
                sb.AppendLine("   - 钢琴独奏：串联两个极轻压缩器 (1.5:1 + 1.5:1) 比用单个 3:1 更自然平滑。");
                sb.AppendLine("易错点：");
                sb.AppendLine("   1. 不要给底鼓(Kick)和贝斯(Bass)盲目添加长混响，极易导致低频浑浊（Muddy）。");
                sb.AppendLine("   2. 低频原声乐器之间（如大提琴与低音提琴、贝斯与左手钢琴）需要拉开频段或声像距离。");
                sb.AppendLine("   3. 弦乐群的高频区域（小提琴的弓弦摩擦泛音约 7-12kHz）如果过亮会显得刺耳，");
                sb.AppendLine("      请使用 Shelf EQ 进行温和衰减而非尖锐切除。");
                sb.AppendLine("   4. 慢歌中人声的每一个气口 (Breath) 都可能被听见——使用手动编辑或");
                sb.AppendLine("      iZotope RX 的 Breath Control 模块适度降低气口音量（而非完全删除）。");
            }
            else if (bpm >= 75 && bpm < 100)
            {
                sb.AppendLine("曲风定位：R&B / Hip-Hop / Neo-Soul / 流行慢歌 / Lo-Fi / Trap (慢速)。");
                sb.AppendLine("母带目标：-9 到 -11 LUFS (强调人声与底鼓的重量感，低频需要物理性冲击)。");
                sb.AppendLine("律动特征：注重律动感（Groove），节奏在“懒散”与“推进”之间摇摆。");
                sb.AppendLine("空间计算：");
                sb.AppendLine($"   - 军鼓/Clap 延迟推荐 {Math.Round(note8Ms, 1)}ms（1/8 音符），");
                sb.AppendLine("     产生黑人音乐特有的 Swing 律动回弹。");
                sb.AppendLine($"   - 人声延迟推荐 {Math.Round(noteDotted8Ms, 1)}ms（附点八分音符），");
                sb.AppendLine("     搭配 Throw Delay（在特定乐句末尾手动自动化发送量）效果极佳。");
                // halfSec is labelled here as a short plate decay; at 90 bpm it prints 1.33 s, and
                // the pre-delay on the next line prints 83.3 ms.
                sb.AppendLine($"   - 混响衰减 {halfSec} 秒（短板混响/Plate），给人声增加厚度但不模糊。");
                sb.AppendLine($"   - 预延迟 {preDelayMs}ms。");
                // This band's low-frequency block is fixed text, and none of its frequency ranges
                // depend on bpm.
                sb.AppendLine("低频策略（核心关注点）：");
                sb.AppendLine("   - 808 贝斯的基频通常在 30-60Hz，泛音延伸至 100-200Hz。");
                sb.AppendLine("   - 底鼓的重击感 (Punch) 通常在 60-100Hz，点击感 (Click) 在 3-5kHz。");
                sb.AppendLine("   - 黄金法则：如果 808 负责超低频 (Sub-bass)，底鼓就应该向上偏移至中低频打击感；");
                sb.AppendLine("     反之，如果底鼓深沉，808 则转为提供中低频泛音纹理。二者绝不可在同一频段争抢。");
                sb.AppendLine("   - 使用 Multiband Sidechain：当底鼓触发时，仅压缩 808 的 60-100Hz 频段，");
                sb.AppendLine("     保留其上方的泛音不变——这是现代 Trap/R&B 的核心混音技法。");
                sb.AppendLine("Hi-Hat 处理技巧：");
                sb.AppendLine("   - 快速连续的 Hi-Hat（如 Trap 风格的三连音 Hi-Hat）极容易在高频区");
                sb.AppendLine("     (8-16kHz) 产生听觉疲劳。使用动态 EQ 在 10kHz 附近设置阈值，");
                sb.AppendLine("     仅在 Hi-Hat 叠加密集时自动衰减 2-3dB。");
                sb.AppendLine("   - 声像处理：Hi-Hat 可以偏离中心 20-40%，与底鼓/军鼓的中央定位形成对比。");
                sb.AppendLine("易错点：");
                sb.AppendLine("   1. 低频掩蔽效应（Masking）——底鼓与808贝斯的频段极易打架。");
                sb.AppendLine("      务必在底鼓发声时，使用动态EQ或侧链避让贝斯频段。");
                sb.AppendLine("   2. 人声 Auto-Tune/Pitch Correction 过度使用会让人声失去情感——");
                sb.AppendLine("      在 R&B 中，轻微的音准偏差是“Soul”的核心组成部分。");
                sb.AppendLine("   3. 不要在采样鼓组上使用过多混响。采样鼓通常已经内含空间信息，");
                sb.AppendLine("      额外混响会导致声音“远离”听众，失去 Hip-Hop 需要的“贴脸”近场感。");
                sb.AppendLine("   4. Lo-Fi 风格：使用 Bit Crusher、iZotope Vinyl 等插件时，");
                sb.AppendLine("      注意将效果挂在辅助发送（Send）上，而非直接 Insert，以便精确控制干湿比。");
            }
            else if (bpm >= 100 && bpm < 125)
            {
                sb.AppendLine("曲风定位：Pop / Rock / Indie / Funk / 现代流行 / K-Pop / J-Pop。");
                sb.AppendLine("母带目标：-8 到 -10 LUFS (商业流行标准，紧凑、有冲击力且声音密度高)。");
                sb.AppendLine("律动特征：中等速度，几乎所有流行乐的“甜蜜地带”(Sweet Spot)。");
                sb.AppendLine("空间计算：要求人声“贴脸”，但又需要适度的空间感支撑。");
                // At 120 bpm this band prints a 62.5 ms pre-delay, a 1.0 s plate decay, a 375 ms
                // vocal delay and a 250 ms instrument delay.
                sb.AppendLine($"   - 混响预延迟(Pre-delay)严格设置为 {preDelayMs}ms，让瞬态通过。");
                sb.AppendLine($"   - 人声主混响推荐 Plate 类型，衰减 {halfSec} 秒。");
                sb.AppendLine($"   - 人声延迟推荐 {Math.Round(noteDotted8Ms, 1)}ms（附点八分音符），");
                sb.AppendLine("     混合极低音量 (-18dB 以下) 做“隐性空间”(Hidden Depth)。");
                sb.AppendLine($"   - 吉他/键盘延迟推荐 {Math.Round(note8Ms, 1)}ms（八分音符），");
                sb.AppendLine("     搭配 LCR 声像可以营造极宽的声场。");
                // The numbered vocal chain below is one list split across three appends; the
                // second and third lines start with arrows that continue it, so they must stay
                // together and in order.
                sb.AppendLine("人声链路（Pop 标准实践）：");
                sb.AppendLine("   1. Gain Staging → 2. 减法 EQ (低切 + 除浑浊) → 3. 1176 快速削峰 (3-5dB)");
                sb.AppendLine("   → 4. LA-2A 平滑托底 (2-3dB) → 5. De-Esser (6-9kHz) → 6. 加法 EQ (气感/临场感)");
                sb.AppendLine("   → 7. 发送至 Delay Bus → 8. 发送至 Reverb Bus。");
                sb.AppendLine("编曲密度管理（核心挑战）：");
                sb.AppendLine("   - Pop/Rock 编曲通常非常密集：人声、和声、吉他×2、键盘、弦乐、鼓、贝斯……");
                // The frequency homes are spread over two appends that form one list; splitting or
                // reordering them would break the sentence.
                sb.AppendLine("   - 黄金法则：每个乐器必须有自己的“频率家园”(Frequency Home)。");
                sb.AppendLine("     人声: 1-5kHz (绝对优先)，吉他: 800Hz-3kHz，键盘: 300Hz-1kHz，");
                sb.AppendLine("     弦乐: 500Hz-8kHz (宽声像分散)，底鼓: 50-100Hz，贝斯: 60-200Hz。");
                sb.AppendLine("   - 在密集编曲段落（如副歌），使用动态 EQ 让伴奏在人声频段 (1-5kHz) 自动避让。");
                sb.AppendLine("   - 利用“段落对比”(Section Contrast)：主歌编曲留白，副歌全面开放。");
                sb.AppendLine("     可以通过 Volume Automation 在副歌将伴奏整体提升 1-2dB 来制造冲击感。");
                sb.AppendLine("易错点：");
                sb.AppendLine("   1. 中频拥挤——吉他、键盘、弦乐群、人声极易在 500Hz-2kHz 糊成一团。");
                sb.AppendLine("      请使用减法 EQ 在伴奏中给人声让出绝对空间。");
                sb.AppendLine("   2. 军鼓的“纸板感”——过度压缩军鼓会让其失去自然的腔体共鸣，");
                sb.AppendLine("      听起来像在拍纸板箱。保持起音时间 > 5ms 以保留瞬态打击感。");
                sb.AppendLine("   3. 和声叠录 (Vocal Stack/Doubles) 处理不当会造成相位问题。");
                sb.AppendLine("      每一轨和声都需要独立的减法 EQ，通常需要大幅切除中低频 (200-500Hz)。");
                sb.AppendLine("   4. 不要在所有乐器上都使用混响。让底鼓、贝斯、近场采样保持“干”声，");
                sb.AppendLine("      只在需要“推远”的元素上使用混响，营造前后层次感（Depth）。");
            }
            else if (bpm >= 125 && bpm < 150)
            {
                sb.AppendLine("曲风定位：Electronic / House / EDM / Future Bass / Trance / Disco。");
                sb.AppendLine("母带目标：-6 到 -8 LUFS (激进的响度，需使用多频段压缩 + Soft Clipper)。");
                sb.AppendLine("律动特征：四四拍（Four-on-the-floor）驱动，底鼓是绝对的节奏骨架。");
                sb.AppendLine("空间计算：");
                sb.AppendLine("   - 侧链（Sidechain/Ducking）是灵魂——不仅是贝斯，合成器 Pad、");
                sb.AppendLine("     甚至混响尾音都需要被底鼓触发侧链产生泵吸（Pumping）感。");
                // One sentence split over two appends, with the eighth note on the first line and
                // the dotted eighth on the second. At 128 bpm the 468.75 ms beat gives 234.4 ms
                // and 351.6 ms.
                sb.AppendLine($"   - 延迟严格同步：{Math.Round(note8Ms, 1)}ms（1/8 音符）或");
                sb.AppendLine($"     {Math.Round(noteDotted8Ms, 1)}ms（附点八分音符）。");
                // At 128 bpm the decay limit prints 0.94 s.
                sb.AppendLine($"   - 混响衰减严格控制在 {halfSec} 秒以内，避免与下一个底鼓碰撞。");
                // At 128 bpm the pre-delay is 58.6 ms; the rest of the sentence continues on the
                // following append.
                sb.AppendLine($"   - 预延迟 {preDelayMs}ms，同时在混响返回轨上挂载侧链压缩（以底鼓为触发源），");
                sb.AppendLine("     让混响尾音在底鼓击打时“让路”。");
                sb.AppendLine("低频工程（核心区域）：");
                sb.AppendLine("   - House/EDM 的底鼓通常是精心设计的多层采样：Sub 层 (30-60Hz) +");
                sb.AppendLine("     Body 层 (60-150Hz) + Click 层 (3-7kHz)。");
                sb.AppendLine("   - 贝斯线 (Bassline)通常为合成器产生，基频在 40-80Hz，");
                sb.AppendLine("     需要使用侧链让底鼓的 Sub 层完全占据其频段。");
                sb.AppendLine("   - 推荐使用 LFOTool / VolumeShaper / Kickstart 进行“绘制式侧链”，");
                sb.AppendLine("     比传统压缩器侧链更精确地控制音量包络曲线形状。");
                sb.AppendLine("Drop/Build-up 能量管理：");
                sb.AppendLine("   - Build-up 段落：逐渐加入白噪声上扫 (Noise Riser)、军鼓渐密滚奏 (Snare Roll)、");
                sb.AppendLine("     高通滤波器逐渐打开底鼓低频。在 Build-up 最后 1-2 拍完全静音（产生“吸气”效果）。");
                sb.AppendLine("   - Drop 段落：瞬间释放所有能量——底鼓全频恢复、贝斯线进入、");
                sb.AppendLine("     同时可以在 Master 轨上用 Limiter 多压 1-2dB 制造额外的冲击感。");
                sb.AppendLine("易错点：");
                // This pitfall tells the reader to use the values printed earlier in this band, so
                // it relies on the delay and decay lines above staying in this same band.
                sb.AppendLine("   1. 空间效果器（Delay/Reverb）时间未与 BPM 对齐——请严格使用上方计算值。");
                sb.AppendLine("   2. 过多的立体声加宽处理会导致低频在单声道回放时相位抵消。");
                sb.AppendLine("      黄金法则：150Hz 以下所有内容必须为纯单声道 (Mono)。");
                sb.AppendLine("   3. 合成器锯齿波 (Saw Wave) Pad 的高频 (10-16kHz) 极其容易产生");
                sb.AppendLine("      数字尖锐感 (Digital Harshness)——使用模拟建模 EQ 或磁带饱和进行柔化。");
                sb.AppendLine("   4. Master 轨上的 Limiter 不应做超过 3-4dB 的增益衰减。如果需要更多响度，");
                sb.AppendLine("      应该回到分轨阶段提高密度，而非在母带阶段强行挤压。");
            }
            else if (bpm >= 150 && bpm < 175)
            {
                sb.AppendLine("曲风定位：Drum and Bass / Dubstep (高速) / Jungle / Happy Hardcore。");
                sb.AppendLine("母带目标：-5 到 -7 LUFS (极致压缩，声墙级密度)。");
                sb.AppendLine("律动特征：断拍 (Breakbeat) 或极速四四拍，鼓组是绝对的焦点。");
                sb.AppendLine("空间计算：所有效果器时间必须极短——");
                // At 160 bpm the sixteenth is 93.75 ms, which the midpoint-to-even rule prints as
                // 93.8.
                sb.AppendLine($"   - 延迟推荐 {Math.Round(note16Ms, 1)}ms（1/16 音符）或更短。");
                // At 160 bpm the decay limit is 0.75 s (375 × 2 / 1000).
                sb.AppendLine($"   - 混响衰减不超过 {halfSec} 秒，且类型仅限 Room 或 Ambience。");
                // Half of the already rounded pre-delay, rounded again. At 150 bpm, 50 ms becomes
                // 25 ms. Section 4's short reverb uses the same expression.
                sb.AppendLine($"   - 预延迟 {Math.Round(preDelayMs / 2.0, 1)}ms（极短，几乎与干声同时到达）。");
                sb.AppendLine("压缩器行为（关键）：");
                sb.AppendLine("   - 所有压缩器的释放时间（Release）必须极短（通常 < 50ms），");
                sb.AppendLine("     确保在下一个音符到来前压缩器已完全复位。");
                sb.AppendLine("   - DnB 的军鼓需要极度的“弹性”(Snap)——起音 0.5-3ms，释放 30-50ms，");
                sb.AppendLine("     比率 4:1-8:1，大幅压缩后再用 Make-up Gain 提升。");
                sb.AppendLine("   - 贝斯（通常为 Reese Bass 或 Wobble Bass）需要使用多频段压缩：");
                sb.AppendLine("     低频段 (< 100Hz) 重压保持稳定，中高频段保留运动感和调制细节。");
                sb.AppendLine("易错点：");
                sb.AppendLine("   1. 滥用长混响——高速曲风中过度使用混响会造成灾难性的相位抵消与浑浊。");
                sb.AppendLine("   2. 断拍编程中，Ghost Note（幽灵音符）的音量如果太大，");
                sb.AppendLine("      会破坏主要节奏的清晰度——通常 Ghost Note 应比主打击低 8-12dB。");
                sb.AppendLine("   3. DnB 的贝斯经常使用大量失真/Overdrive，");
                sb.AppendLine("      确保失真后用 EQ 切除产生的多余超高频谐波 (> 12kHz)。");
            }
            else
            {
                sb.AppendLine("曲风定位：Speedcore / Gabber / Extratone / 极速实验电子。");
                sb.AppendLine("母带目标：-4 到 -6 LUFS (接近数字天花板的极限响度)。");
                sb.AppendLine("律动特征：纯粹的暴力美学，声音设计 (Sound Design) 重于传统混音理论。");
                sb.AppendLine("空间计算：几乎不使用传统混响。如需要空间效果，");
                // The sixteenth note is the only value this band inserts; at 200 bpm it prints 75
                // ms.
                sb.AppendLine($"   使用极短的卷积混响 (< 0.3s) 或纯延迟 ({Math.Round(note16Ms, 1)}ms)。");
                sb.AppendLine("特殊注意：");
                sb.AppendLine("   - 失真/Bitcrusher/Waveshaper 是核心工具而非“效果”。");
                sb.AppendLine("   - 压缩器可能需要工作在“完全破坏”模式——即有意让压缩器产生失真。");
                sb.AppendLine("   - 监听安全：此 BPM 范围的音乐能产生极高的声压级 (SPL)，");
                sb.AppendLine("     长时间监听务必控制音量并定期休息，保护听力。");
                sb.AppendLine("易错点：");
                sb.AppendLine("   1. 即使是极端风格，也需要保持底鼓与贝斯的最基本分离——");
                sb.AppendLine("      否则低频变成纯粹的噪声而非有冲击力的打击。");
                sb.AppendLine("   2. 频繁使用 True Peak Limiter 确保输出不超过 -0.3 dBTP，");
                sb.AppendLine("      避免在流媒体平台上被转码时产生破音。");
                sb.AppendLine("   3. 母带阶段使用抖动 (Dither) 导出 16bit 文件时，");
                sb.AppendLine("      选择 POW-r 3 型抖动以最大限度保留极端动态内容的细节。");
            }

            // A bare AppendLine writes only a line break, which gives the blank line separating
            // sections.
            sb.AppendLine();
            // Section 2 depends only on vocalType; no branch below tests bpm.
            sb.AppendLine("【2. 定制化人声处理建议】");
            // The description is echoed exactly as given. Concatenating a null would yield an
            // empty string, but the Contains call in the next test would then throw
            // NullReferenceException.
            sb.AppendLine("当前选取特征：" + vocalType);
            sb.AppendLine();

            // Vocal branches are picked by substring tests in a fixed order, and each test accepts
            // either of two keywords. The first match wins, so text containing a keyword from this
            // pair and one from a later pair gets only this branch. string.Contains(string)
            // compares ordinally, so a keyword must appear character for character. Text that
            // matches no pair gets the generic chain in the final else.
            if (vocalType.Contains("深沉") || vocalType.Contains("浑厚"))
            {
                // This branch prints no tempo-derived value at all; its delay advice is a fixed
                // millisecond range. Every other vocal branch inserts at least one computed value.
                sb.AppendLine("深沉/浑厚人声处理方案");
                sb.AppendLine("频率特征分析：");
                sb.AppendLine("  · 基频范围：通常 80-250Hz（男中/低音域）。");
                sb.AppendLine("  · 优势频段：低频温暖度、胸腔共鸣感极佳。");
                sb.AppendLine("  · 问题频段：200-350Hz 容易出现“盒音”(Boxy/Boominess)。");
                sb.AppendLine("  · 近距离录音时会因“近距效应”(Proximity Effect) 额外增强低频。");
                sb.AppendLine("EQ 策略：");
                sb.AppendLine("  · 低切 (High-Pass Filter)：使用 FabFilter Pro-Q3 在 80Hz 处做 24dB/oct");
                sb.AppendLine("    低切。如果近距效应严重，可提高至 100Hz。");
                sb.AppendLine("  · 盒音处理：在 200-350Hz 区域使用动态 EQ (而非静态 EQ)，");
                sb.AppendLine("    仅在这个频段能量过强时才衰减 3-5dB——这样可以保留浑厚感的同时去除浑浊。");
                sb.AppendLine("  · 清晰度提升：在 3-5kHz 做窄 Q 值 (Q=2-3) 提升 2-4dB，");
                sb.AppendLine("    让辅音清晰度穿透混音。");
                sb.AppendLine("  · 空气感：在 12kHz 以上做 Shelf 提升 1-2dB (使用模拟建模 EQ 如 Neve 1073");
                sb.AppendLine("    会比数字 EQ 更自然)。注意深沉嗓音的高频泛音本身较少，");
                sb.AppendLine("    不宜过度提升否则会引入噪声。");
                sb.AppendLine("动态控制：");
                sb.AppendLine("  · 底盘已经很稳，不需要激进压缩。");
                sb.AppendLine("  · 推荐 Waves CLA-2A（光电压缩）进行平滑的 2-3dB 增益衰减，保持自然度。");
                sb.AppendLine("  · 光电压缩器的特性是“程序依赖性释放”(Program-Dependent Release)，");
                sb.AppendLine("    非常适合浑厚人声的自然起伏。");
                sb.AppendLine("  · 如果某些乐句动态差异极大，可在 CLA-2A 之前串联一个 FET 压缩器");
                sb.AppendLine("    (如 1176) 仅做 1-2dB 的轻微削峰。");
                sb.AppendLine("空间处理：");
                sb.AppendLine("  · 混响类型推荐 Room 或短 Plate，衰减时间偏短。");
                sb.AppendLine("  · 深沉嗓音的低频成分会污染混响尾音——");
                sb.AppendLine("    务必在混响发送前或混响插件内部做 300Hz 低切。");
                sb.AppendLine("  · 延迟推荐使用 Slap-Back Delay（40-120ms，无反馈），");
                sb.AppendLine("    增加声音的“厚度”而不增加模糊感。");
                // Each keyword branch ends with an advanced-techniques block; the generic branch
                // at the end does not.
                sb.AppendLine("高级技巧：");
                sb.AppendLine("  · 平行压缩 (Parallel/New York Compression)：");
                sb.AppendLine("    复制人声轨到一个辅助轨，使用激进压缩 (10:1, 快速起/释放)，");
                sb.AppendLine("    将其低量混入原轨。这会提升细节和密度而不损失自然感。");
                sb.AppendLine("  · 多频段饱和 (Multiband Saturation)：");
                sb.AppendLine("    仅对 1-4kHz 频段添加轻微谐波饱和，提升“穿透力”而不影响低频根基。");
            }
            else if (vocalType.Contains("清亮") || vocalType.Contains("高亢"))
            {
                sb.AppendLine("清亮/高亢人声处理方案");
                sb.AppendLine("频率特征分析：");
                sb.AppendLine("  · 基频范围：通常 200-500Hz（女声/男高音）。");
                sb.AppendLine("  · 优势频段：2-6kHz 的临场感 (Presence) 和穿透力极强。");
                sb.AppendLine("  · 问题频段：3-4kHz 可能过于刺耳 (Harsh/Strident)，");
                sb.AppendLine("    6-9kHz 齿音 (Sibilance) 严重。");
                sb.AppendLine("  · 高亢嗓音在录制时容易让话筒振膜产生瞬态失真——");
                sb.AppendLine("    录音阶段就应该多留 6dB 裕量。");
                sb.AppendLine("EQ 策略：");
                sb.AppendLine("  · 低切可推高至 100-120Hz（高音人声在此以下几乎没有有用信息）。");
                sb.AppendLine("  · 200-300Hz 区域可能需要衰减 2-3dB 去除“闷声”(Muddiness)。");
                sb.AppendLine("  · 关键：在 2k-4kHz 区域使用动态 EQ 压制突出的泛音尖峰，");
                sb.AppendLine("    而非静态 EQ 切除——静态切除会让安静段落的人声变暗。");
                sb.AppendLine("  · 8-12kHz 的“Air Band”可以做 Shelf 提升 1-2dB，");
                sb.AppendLine("    但需要在 De-Esser 之后进行，否则齿音会被同步放大。");
                sb.AppendLine("动态控制：");
                sb.AppendLine("  · 串联压缩 (Serial Compression) 是黄金标准：");
                sb.AppendLine("    第一级：1176 (FET) - 快速起音 (<1ms), 快释放 - 做 3-5dB 削峰，");
                sb.AppendLine("    控制爆发性的动态峰值（如高音长音的突然爆发）。");
                sb.AppendLine("    第二级：LA-2A (光电) - 做 2-3dB 平滑压缩，将整体动态托底。");
                sb.AppendLine("  · 合计压缩量控制在 5-8dB，避免过度压缩导致的“泵感”(Pumping)。");
                sb.AppendLine("齿音消除（极其重要！）：");
                sb.AppendLine("  · 必挂 De-Esser——高亢嗓音的齿音是混音中最常见的投诉之一。");
                sb.AppendLine("  · 推荐工具：FabFilter Pro-DS 或 iZotope RX De-Ess。");
                sb.AppendLine("  · 频率锁定范围：6-9kHz（具体需根据歌手特征扫频确定）。");
                sb.AppendLine("  · 建议使用“宽带”(Wide Band) 模式而非“分频”(Split Band) 模式——");
                sb.AppendLine("    宽带模式虽然在齿音出现时会短暂衰减全频，但听感更自然。");
                sb.AppendLine("  · 如果单个 De-Esser 不够，可以串联两个轻微的 De-Esser，");
                sb.AppendLine("    每个仅衰减 2-3dB，比单个衰减 5-6dB 更透明。");
                sb.AppendLine("空间处理：");
                sb.AppendLine("  · 高亢嗓音与 Plate 混响是天作之合——");
                sb.AppendLine("    Plate 的高频反射密度高，能完美包裹清亮人声。");
                // Reuses the same halfSec and preDelayMs as the tempo bands, so at 120 bpm it
                // prints 1.0 s and 62.5 ms.
                sb.AppendLine($"  · 衰减 {halfSec} 秒，预延迟 {preDelayMs}ms。");
                sb.AppendLine("  · 延迟可尝试 Stereo Delay（左右声道不同时间），");
                // The stereo delay pairs the eighth with the dotted eighth, 250 ms and 375 ms at
                // 120 bpm, a 2:3 split that holds at every tempo.
                sb.AppendLine($"    例如左 {Math.Round(note8Ms, 1)}ms / 右 {Math.Round(noteDotted8Ms, 1)}ms。");
                sb.AppendLine("高级技巧：");
                sb.AppendLine("  · 录音阶段使用 Neumann U87 或类似大震膜话筒时，");
                sb.AppendLine("    可尝试偏轴录音 (Off-Axis Recording) 15-30度角，自然衰减刺耳频段。");
                sb.AppendLine("  · 磁带模拟插件 (如 Waves J37, UAD Studer A800) 可以极其有效地");
                sb.AppendLine("    柔化高频数字尖锐感——插入在效果链的最后一环。");
            }
            else if (vocalType.Contains("柔和") || vocalType.Contains("气声"))
            {
                sb.AppendLine("柔和/气声人声处理方案");
                sb.AppendLine("频率特征分析：");
                sb.AppendLine("  · 特征：大量气流噪声 (Breathiness)，基频能量相对较弱，");
                sb.AppendLine("    泛音结构稀疏但高频“空气感”极佳。");
                sb.AppendLine("  · 优势频段：10kHz+ 的气感 (Airiness) 是这类嗓音的灵魂。");
                sb.AppendLine("  · 问题频段：过多的气流噪声可能在 1-3kHz 产生“沙沙声”干扰。");
                sb.AppendLine("  · 低频（200Hz 以下）可能混有话筒震动和呼吸声的机械噪声。");
                sb.AppendLine("EQ 策略：");
                sb.AppendLine("  · 低切 100Hz（使用 12dB/oct 而非 24dB/oct，避免低切过于陡峭");
                sb.AppendLine("    导致 100Hz 附近出现相位偏移引起的音色突变）。");
                sb.AppendLine("  · 使用带有模拟风味的 EQ（如 Waves PuigTec EQP-1A 或 UAD Pultec）");
                sb.AppendLine("    在 10kHz 以上做宽 Q 值 Shelf 提升 2-4dB，放大“空气感”。");
                sb.AppendLine("    Pultec 的独特电路会在提升的同时在略低频段产生轻微凹陷，");
                sb.AppendLine("    这种“Pultec Trick”天然适合气声人声的塑形。");
                sb.AppendLine("  · 在 1-2kHz 区域可以做轻微提升 (1-2dB) 增加辅音清晰度，");
                sb.AppendLine("    让歌词可辨识度 (Intelligibility) 不因气声特质而下降。");
                sb.AppendLine("动态控制：");
                sb.AppendLine("  · 气声人声的动态范围通常较小（因为歌手本身就在“低动态”下演唱），");
                sb.AppendLine("    但细节信息极为丰富——我们需要提取这些细节。");
                sb.AppendLine("  · 推荐使用极其轻柔的平行压缩 (Parallel Compression)：");
                sb.AppendLine("    在辅助轨上使用超重压缩 (∞:1, 快起快释, 压 10-15dB)，");
                sb.AppendLine("    然后仅将 10-20% 的压缩信号混入原始干声。");
                sb.AppendLine("    这会让气声中的微弱泛音和尾韵全部浮现，同时不损失自然呼吸感。");
                sb.AppendLine("  · 光学压缩器 (CLA-2A) 设为极轻压缩 (1-2dB) 做基础托底。");
                sb.AppendLine("空间处理（极其关键——空间塑造气声人声的“仙气”）：");
                // Unlike the other branches, the main reverb decay here is a fixed 2–3 s and not
                // halfSec.
                sb.AppendLine("  · 主混响：长尾音 Plate 混响（衰减 2-3 秒），");
                sb.AppendLine("    混合比例可以比其他人声类型高得多（-9 到 -6dB 返回量）。");
                sb.AppendLine($"  · 预延迟 {preDelayMs}ms。");
                sb.AppendLine("  · 辅助混响：搭配一个短 Room 混响 (0.5-0.8 秒) 做“近场空间”，");
                sb.AppendLine("    与长 Plate 形成前后层次对比。");
                // A quarter note is the raw beat length, rounded for display: 500 ms at 120 bpm,
                // 666.7 ms at 90 bpm. Section 4's ping-pong delay prints the same expression.
                sb.AppendLine($"  · 延迟：1/4 音符 ({Math.Round(beatMs, 1)}ms) Ping-Pong Delay，");
                sb.AppendLine("    反馈 30-50%，加入高切滤波 (8kHz) 让延迟回声逐渐变暗，");
                sb.AppendLine("    模拟自然声学空间的高频吸收特性。");
                sb.AppendLine("  · Shimmer Reverb：如果是 Dream-Pop / Ethereal 风格，");
                sb.AppendLine("    在长混响中叠加八度上移 (Octave Shift) 的 Shimmer 效果，极具仙气。");
                sb.AppendLine("高级技巧：");
                sb.AppendLine("  · 录音阶段：使用高灵敏度电容话筒 (如 AKG C414) 并将增益适度提高，");
                sb.AppendLine("    贴近录音 (6-8 英寸) 以充分捕捉气息细节。必须使用防喷罩。");
                sb.AppendLine("  · 噪声门 (Noise Gate) 慎用！气声人声的有用信号与底噪的界限极为模糊，");
                sb.AppendLine("    错误的阈值设置会切掉珍贵的尾韵和气息。推荐手动编辑静音段。");
                sb.AppendLine("  · Vocal Chop 技法：将某些气声片段剪切、反转 (Reverse)、");
                sb.AppendLine("    拉伸 (Time Stretch)，作为氛围元素叠加在编曲中。");
            }
            else if (vocalType.Contains("强力") || vocalType.Contains("穿透"))
            {
                sb.AppendLine("强力/穿透人声处理方案");
                sb.AppendLine("频率特征分析：");
                sb.AppendLine("  · 特征：极高的声压级输出，动态范围巨大（轻唱到怒吼可差 20dB+），");
                sb.AppendLine("    中高频穿透力极强，带有强烈的喉部压缩 (Natural Compression)。");
                sb.AppendLine("  · 优势频段：1-5kHz 的能量密度极高，天然能穿透密集编曲。");
                sb.AppendLine("  · 问题频段：3kHz 附近的“尖锐峰值”(Harsh Peak) 极具侵略性，");
                sb.AppendLine("    2-4kHz 是人耳最敏感的频段（等响度曲线的低谷区域），过强会导致听觉疲劳。");
                sb.AppendLine("  · 800Hz-1kHz 的“鼻音”(Nasal) 区域在发力时可能很突出。");
                sb.AppendLine("EQ 策略：");
                sb.AppendLine("  · 低切至 120Hz（强力嗓音的低频通常是无用的机械噪声和握话筒声）。");
                sb.AppendLine("  · 3kHz 附近：强烈建议使用 Oeksound Soothe2 或 Sonible smart:EQ 3");
                sb.AppendLine("    进行自适应频率抑制——这些 AI 工具能实时追踪并仅在刺耳频率冒头时");
                sb.AppendLine("    进行精准衰减，远比静态/动态 EQ 更透明。");
                sb.AppendLine("  · 如果没有 Soothe2，使用 FabFilter Pro-Q3 的动态 EQ 功能，");
                sb.AppendLine("    在 2.5-4kHz 设置 2-3 个动态节点，每个衰减 3-5dB，Q=3-5。");
                sb.AppendLine("  · 800Hz 鼻音区域：窄 Q (Q=5-8) 衰减 2-4dB。");
                sb.AppendLine("  · 不建议大幅提升高频——这类嗓音的高频能量已经很充足。");
                sb.AppendLine("动态控制（最核心的环节）：");
                sb.AppendLine("  · 这是最需要压缩的人声类型，但也是最容易压“坏”的。");
                sb.AppendLine("  · 推荐三级串联压缩：");
                sb.AppendLine("    第一级 (Clip Gain / 手动增益编辑)：");
                sb.AppendLine("      在 DAW 中手动将最响的乐句降低 3-6dB，最轻的乐句提高 2-3dB。");
                sb.AppendLine("      这是最透明的动态控制方式，零音染。");
                sb.AppendLine("    第二级 (FET 压缩器 - 1176 或 Distressor)：");
                sb.AppendLine("      比率 4:1-8:1，快速起音 (<5ms)，中速释放 (50-100ms)，");
                sb.AppendLine("      做 4-6dB 增益衰减。FET 压缩的“味道”（轻微谐波失真）");
                sb.AppendLine("      非常适合强力嗓音，增加密度和攻击性。");
                sb.AppendLine("    第三级 (VCA 或光电压缩器)：");
                sb.AppendLine("      比率 2:1，慢起音 (20-30ms)，自动释放。");
                sb.AppendLine("      做 2-3dB 的最终托底，让整体动态更加一致。");
                sb.AppendLine("  · 合计压缩量可达 8-12dB，但分散在三级中，每级不超过 4-6dB。");
                sb.AppendLine("饱和度（增强穿透力的秘密武器）：");
                sb.AppendLine("  · 添加微量饱和器 (Soundtoys Decapitator / Waves Abbey Road");
                sb.AppendLine("    Saturator / FabFilter Saturn 2)。");
                sb.AppendLine("  · 使用“磁带”(Tape) 或“电子管”(Tube) 模式，Drive 不超过 20%。");
                sb.AppendLine("  · 作用原理：饱和器会添加偶次谐波 (Even Harmonics)，");
                sb.AppendLine("    这些谐波出现在基频的八度、四度等位置，");
                sb.AppendLine("    让人声在不提升音量的情况下听起来更“大”、更“满”。");
                sb.AppendLine("  · 多频段饱和：仅对 1-4kHz 做饱和处理，保持低频干净。");
                sb.AppendLine("空间处理：");
                sb.AppendLine("  · 强力人声不需要太多混响——混响会削弱其“贴脸”的冲击感。");
                // halfSec again, printed as the short room decay; 1.0 s at 120 bpm.
                sb.AppendLine($"  · 短 Room/Chamber ({halfSec} 秒)，极低发送量 (-18dB 以下)。");
                // Dotted eighth for the throw delay, 375 ms at 120 bpm; the sentence continues on
                // the next append.
                sb.AppendLine($"  · 延迟优先于混响：{Math.Round(noteDotted8Ms, 1)}ms Throw Delay");
                sb.AppendLine("    （仅在特定乐句结尾手动打开发送），制造戏剧性回声效果。");
                sb.AppendLine("高级技巧：");
                sb.AppendLine("  · 自动化骑量 (Automation Riding)：这是强力嗓音混音中不可或缺的步骤。");
                sb.AppendLine("    即使挂了三级压缩，仍然需要手动画音量自动化微调每个乐句的响度。");
                sb.AppendLine("  · 在副歌段落，可以将人声轨复制一份（Double Track），");
                sb.AppendLine("    Hard Pan 到左右两侧，做减法 EQ 后以 -6dB 混入，");
                sb.AppendLine("    制造“人声墙”(Vocal Wall) 效果。");
            }
            else if (vocalType.Contains("沙哑") || vocalType.Contains("粗糙"))
            {
                sb.AppendLine("沙哑/粗糙人声处理方案");
                sb.AppendLine("频率特征分析：");
                sb.AppendLine("  · 特征：声带闭合不完全产生的气流紊乱，赋予声音独特的“砂纸”质感。");
                sb.AppendLine("  · 优势频段：中频（500Hz-2kHz）极具辨识度和情感张力。");
                sb.AppendLine("  · 问题频段：2-5kHz 区域的粗糙泛音可能在长时间聆听后令人疲劳，");
                sb.AppendLine("    同时低频气流噪声（100-200Hz）比正常嗓音更多。");
                sb.AppendLine("EQ 策略：");
                sb.AppendLine("  · 低切 90-100Hz，温和斜率 (12dB/oct)。");
                sb.AppendLine("  · 核心原则：不要试图“修复”沙哑感——这是这类嗓音的灵魂。");
                sb.AppendLine("  · 仅在 2-5kHz 中过于突出的“尖刺”频率点做窄 Q 值（Q=5-8）衰减 2-3dB。");
                sb.AppendLine("  · 可以使用 Soothe2 的“Soft”模式做极轻微的自适应平滑。");
                sb.AppendLine("  · 800Hz-1.2kHz 的“温暖区”可以适度提升 1-2dB，增强嗓音的情感厚度。");
                sb.AppendLine("动态控制：");
                sb.AppendLine("  · VCA 压缩器 (如 SSL G-Bus Comp 或 API 2500)：");
                sb.AppendLine("    比率 3:1，起音 10-15ms，释放 Auto。");
                sb.AppendLine("  · VCA 的中性特质不会给已经“脏”的声音增加更多染色。");
                sb.AppendLine("  · 手动增益编辑 (Clip Gain) 在此尤为重要——沙哑嗓音的动态不稳定性");
                sb.AppendLine("    比其他类型更大，压缩器无法完美处理所有情况。");
                sb.AppendLine("空间处理：");
                sb.AppendLine("  · 沙哑人声搭配 Tape Echo / 磁带延迟效果极佳。");
                // The dotted eighth is the only computed value in this branch; 642.9 ms at 70 bpm.
                sb.AppendLine($"  · 推荐 {Math.Round(noteDotted8Ms, 1)}ms 的 Tape Delay（如 Waves J37），");
                sb.AppendLine("    磁带的自然高频衰减和颤动 (Wow & Flutter) 与沙哑嗓音完美融合。");
                sb.AppendLine("  · 混响可选用 Spring Reverb（弹簧混响）——带有独特的金属质感，");
                sb.AppendLine("    与沙哑嗓音的“原始感”相得益彰。");
                sb.AppendLine("高级技巧：");
                sb.AppendLine("  · 录音阶段选用动圈话筒（如 Shure SM7B 或 Electro-Voice RE20），");
                sb.AppendLine("    动圈话筒的瞬态响应比电容话筒慢，天然柔化粗糙的高频泛音。");
                sb.AppendLine("  · 微量的 Chorus 效果 (Mix 5-10%) 可以让沙哑声线更“丰满”，");
                sb.AppendLine("    弥补声带不完全闭合导致的泛音缺失。");
            }
            else
            {
                sb.AppendLine("通用人声处理链路");
                sb.AppendLine("标准信号链路（按顺序插入）：");
                sb.AppendLine("  1. Gain Staging（增益归零）");
                sb.AppendLine("     · 将输入信号平均响度校准至 -18dBFS (= 0 VU)。");
                sb.AppendLine("     · 这确保后续所有插件工作在其“甜蜜区域”(Sweet Spot)。");
                sb.AppendLine("  2. 减法 EQ (Subtractive EQ)");
                sb.AppendLine("     · 低切 80-120Hz（根据嗓音基频决定）。");
                sb.AppendLine("     · 扫描并衰减 200-500Hz 中的浑浊频率。");
                sb.AppendLine("     · 扫描并衰减 2-5kHz 中的刺耳频率。");
                sb.AppendLine("     · 推荐：FabFilter Pro-Q3 (精准)、Maag EQ4 (音乐性)。");
                sb.AppendLine("  3. FET 快速压缩 (1176 型)");
                sb.AppendLine("     · 比率 4:1，快速起音 (<3ms)，中速释放 (50-80ms)。");
                sb.AppendLine("     · 目标：削掉动态峰值 3-5dB。");
                sb.AppendLine("     · 推荐：UAD 1176, Waves CLA-76, Plugin Alliance Purple Audio MC77。");
                sb.AppendLine("  4. 光电平滑压缩 (LA-2A 型)");
                sb.AppendLine("     · 做 2-3dB 的整体平滑托底。");
                sb.AppendLine("     · 程序依赖性释放让动态过渡极其自然。");
                sb.AppendLine("     · 推荐：Waves CLA-2A, UAD LA-2A, Arturia Comp TUBE-STA。");
                sb.AppendLine("  5. 齿音消除器 (De-Esser)");
                sb.AppendLine("     · 针对 5-9kHz 区域做动态衰减。");
                sb.AppendLine("     · 推荐：FabFilter Pro-DS, iZotope RX De-Ess。");
                sb.AppendLine("  6. 加法 EQ (Additive EQ) [可选]");
                sb.AppendLine("     · 在上一步之后，提升所需的“临场感”(2-5kHz) 和“空气感”(10kHz+)。");
                sb.AppendLine("     · 推荐使用带有模拟染色的 EQ (Neve 1073, Pultec EQP-1A)。");
                sb.AppendLine("  7. 发送至空间效果总线");
                // The generic chain ends with three tempo-derived figures: at 120 bpm a 375 ms
                // delay, then a 62.5 ms pre-delay and a 1.0 s decay on the following two appends,
                // which form one sentence.
                sb.AppendLine($"     · Delay Bus: {Math.Round(noteDotted8Ms, 1)}ms 附点八分延迟。");
                sb.AppendLine($"     · Reverb Bus: Plate 混响, 预延迟 {preDelayMs}ms,");
                sb.AppendLine($"       衰减 {halfSec} 秒, 混响前低切 300Hz。");
            }

            // From here on, vocalType is never read again. Sections 3 and 6 through 9 read neither
            // input, so their text is identical on every call.
            sb.AppendLine();
            // Section 3 is a frequency reference ordered from the lowest band to the highest, with
            // a blank line after each band.
            sb.AppendLine("【3. 混音频率速查手册 (EQ 黄金频段表)】");
            sb.AppendLine();
            sb.AppendLine("  20-60Hz:   超低频 (Sub-Bass)");
            sb.AppendLine("     · 感知方式：用身体“感受”而非耳朵“听到”。");
            sb.AppendLine("     · 对应乐器：808 Sub-Bass, 底鼓的最低频成分, 管风琴踏板音。");
            sb.AppendLine("     · 混音建议：除了 808 和底鼓，所有乐器都应在此区域做低切。");
            sb.AppendLine("     · 常见问题：过多的超低频会在小尺寸音箱上不可见但消耗大量动态裕量，");
            sb.AppendLine("       导致母带阶段 Limiter 过早触发。");
            sb.AppendLine();
            sb.AppendLine("  60-200Hz:  低频 (Bass)");
            sb.AppendLine("     · 感知方式：温暖感、重量感、音乐的“根基”。");
            sb.AppendLine("     · 对应乐器：贝斯吉他基频, 底鼓 Body, 大提琴低音区, 男低音人声基频。");
            sb.AppendLine("     · 混音建议：这是底鼓与贝斯争抢的核心战场。使用侧链或动态 EQ 让二者交替。");
            // The arrow is written as plain "->" characters inside the string, not as an operator.
            sb.AppendLine("     · 100-200Hz: 过多 -> '轰隆'(Boomy); 过少 -> 声音单薄无力。");
            sb.AppendLine();
            sb.AppendLine("  200-500Hz: 中低频 (Low-Mids)");
            sb.AppendLine("     · 别名：“泥潭区域”(Mud Zone)。");
            sb.AppendLine("     · 感知方式：温暖度与丰满度，但过多则浑浊不堪。");
            sb.AppendLine("     · 对应乐器：吉他低频、钢琴低音区、人声胸腔共鸣、军鼓腔体共鸣。");
            sb.AppendLine("     · 混音建议：几乎所有混音中，至少有 3-5 个乐器需要在此区域做减法 EQ。");
            sb.AppendLine("     · 关键技法：在人声上，250-350Hz 的衰减可以极大提升清晰度。");
            sb.AppendLine("       在吉他上，300-500Hz 的衰减可以为贝斯让路。");
            sb.AppendLine();
            sb.AppendLine("  500Hz-1kHz: 中频低段 (Mid-Low)");
            sb.AppendLine("     · 感知方式：声音的“身体”(Body)。");
            sb.AppendLine("     · 700-900Hz: '鼻音'(Nasal) / '纸板箱感'(Honky/Boxy)。");
            sb.AppendLine("     · 混音建议：军鼓的“盒音”通常在 800Hz 左右。");
            sb.AppendLine("       铜管乐器的“闷声”通常在 500-700Hz。适度衰减可以让声音更开放。");
            sb.AppendLine();
            sb.AppendLine("  1kHz-4kHz: 中高频 / 临场感区域 (Presence)");
            sb.AppendLine("     · 别名：“战场区域”——人耳最敏感的频段 (Fletcher-Munson 等响度曲线最低点)。");
            sb.AppendLine("     · 感知方式：辅音清晰度、声音的“贴近感”和“攻击性”。");
            sb.AppendLine("     · 2-4kHz 的微小变化就能显著改变声音的感知距离（远/近）。");
            sb.AppendLine("     · 混音建议：人声在此区域拥有绝对优先权。所有伴奏乐器应在此做让步。");
            sb.AppendLine("     · 3kHz: 人声“尖锐感”的核心——过多让人不适，过少则人声被埋没。");
            sb.AppendLine();
            sb.AppendLine("  4kHz-8kHz: 高中频 / 穿透力区域 (Brilliance)");
            sb.AppendLine("     · 感知方式：声音的“亮度”、金属质感、弦乐器的“丝绸感”。");
            sb.AppendLine("     · 5-7kHz: 齿音 (Sibilance) 的主要能量区域。");
            sb.AppendLine("     · 6-8kHz: 铜钹/Hi-Hat 的“炸裂感”。");
            sb.AppendLine("     · 混音建议：De-Esser 的目标区域。此区域过亮会导致严重的听觉疲劳。");
            sb.AppendLine();
            sb.AppendLine("  8kHz-16kHz: 高频 / 空气感区域 (Air)");
            sb.AppendLine("     · 感知方式：“空气感”、“开放感”、音乐的“光泽”。");
            sb.AppendLine("     · 10-12kHz: 铜钹的亮度尾音。");
            sb.AppendLine("     · 12-16kHz: 人声/原声乐器的“气感”泛音。");
            sb.AppendLine("     · 混音建议：使用 Shelf EQ 或 Pultec 式 EQ 做宽域提升。");
            sb.AppendLine("       此区域的提升应在所有减法 EQ 和 De-Esser 之后进行。");
            sb.AppendLine();
            sb.AppendLine("  16kHz-20kHz: 超高频 (Ultra-High)");
            sb.AppendLine("     · 感知方式：大部分成年人已无法清晰听到 16kHz 以上。");
            sb.AppendLine("     · 混音建议：此区域的微弱能量对“高保真感”有心理上的贡献。");
            sb.AppendLine("       在母带阶段，不建议在此做任何衰减。如有噪声问题，");
            sb.AppendLine("       使用线性相位 (Linear Phase) EQ 处理以避免相位偏移。");
            sb.AppendLine();

            // Section 4 is an eight-step workflow whose steps are numbered inside the strings.
            // Step 4 points forward to the section 9 cheat sheet and step 8 points back to section
            // 1's loudness targets, so renumbering or removing sections means editing those
            // strings.
            sb.AppendLine("【4. 实战操作指南 (从建立工程到最终导出)】");
            sb.AppendLine();
            sb.AppendLine("  步骤 1 - 工程初始化与增益编排 (Gain Staging)");
            sb.AppendLine("  · 创建统一的工程模板：设置采样率 48kHz / 24bit（视频项目）或 44.1kHz / 24bit（纯音乐）。");
            sb.AppendLine("  · 建立轨道编组 (Group/Bus)：");
            sb.AppendLine("    - 鼓组 Bus (Drum Bus)：底鼓、军鼓、Hi-Hat、Overhead、Room Mic");
            sb.AppendLine("    - 低音 Bus (Bass Bus)：贝斯吉他、808、合成贝斯");
            sb.AppendLine("    - 和声 Bus (Harmonic Bus)：吉他、键盘、钢琴、合成器");
            sb.AppendLine("    - 弦乐 Bus (Strings Bus)：小提琴组、中提琴组、大提琴组、低音提琴");
            sb.AppendLine("    - 人声 Bus (Vocal Bus)：主唱、和声、人声效果");
            sb.AppendLine("    - 效果 Bus (FX Bus)：Delay Return、Reverb Return");
            sb.AppendLine("  · 所有轨道挂载 VU 表插件（如 Waves VU Meter, TBProAudio mvMeter2），");
            sb.AppendLine("    进入任何效果器前，将每轨平均响度校准至 -18dBFS (= 0 VU)。");
            sb.AppendLine("  · 原因：几乎所有模拟建模插件（SSL、Neve、1176 等）都是基于 0 VU 输入来");
            sb.AppendLine("    设计其“甜蜜区域”的。输入过大会导致未预期的失真和非线性行为。");
            sb.AppendLine();
            sb.AppendLine("  步骤 2 - 粗略平衡 (Rough Mix / Static Mix)");
            sb.AppendLine("  · 不做任何 EQ/压缩/效果器，仅通过音量推子和声像做基础平衡。");
            sb.AppendLine("  · 声像分配原则 (LCR Panning)：");
            sb.AppendLine("    中央 (Center): 人声、底鼓、军鼓、贝斯");
            sb.AppendLine("    左侧: 原声吉他 L、键盘 L、小提琴组 (管弦乐)、Hi-Hat (视风格)");
            sb.AppendLine("    右侧: 原声吉他 R、键盘 R、大提琴组 (管弦乐)、Ride (视风格)");
            sb.AppendLine("    宽声像: Overhead L/R、Room Mic L/R、合成器 Pad L/R");
            sb.AppendLine("  · 先设置最重要的元素——通常是人声和底鼓——然后围绕它们构建其他乐器。");
            sb.AppendLine("  · 在这个阶段花 30-60 分钟反复调整推子，直到“几乎可以听”为止。");
            sb.AppendLine("    一个好的粗略平衡是混音成功的 70%。");
            sb.AppendLine();
            sb.AppendLine("  步骤 3 - 减法 EQ (Subtractive EQ)");
            sb.AppendLine("  · 在几乎所有非低频乐器上做 80-120Hz 的低切 (High-Pass Filter)，");
            sb.AppendLine("    把低频空间完全让给贝斯和底鼓。");
            sb.AppendLine("  · 使用“扫频法” (Sweep Method) 找到问题频率：");
            sb.AppendLine("    1. 在 EQ 上建立一个窄 Q (Q=8-12) 的大幅提升 (+10-12dB) 节点。");
            sb.AppendLine("    2. 在 200Hz-5kHz 范围内缓慢移动这个节点。");
            sb.AppendLine("    3. 当某个频率听起来格外刺耳/浑浊/不适时，那就是问题频率。");
            sb.AppendLine("    4. 将该节点从“提升”改为“衰减”，Q 值放宽至 2-4，衰减 2-5dB。");
            sb.AppendLine("  · 规则：减法 EQ 阶段不做任何提升。只削不加。");
            sb.AppendLine();
            sb.AppendLine("  步骤 4 - 动态控制与压缩");
            sb.AppendLine("  · 按照下方“乐器压缩速查表”配置各轨道的压缩器参数。");
            sb.AppendLine("  · 核心原则：保留原声乐器的物理瞬态（起音不要太快），");
            sb.AppendLine("    压缩电子音色时可以更激进（起音可以极快）。");
            sb.AppendLine("  · 检查标准：开关 Bypass 对比——压缩后的声音应该“更稳定”但不应该“更小”。");
            sb.AppendLine("    如果感觉变小了，检查 Make-up Gain 设置。");
            sb.AppendLine("  · 平行压缩提示：鼓组 Bus 上的平行压缩（NY Compression）");
            sb.AppendLine("    是让鼓组既有冲击力又有密度的经典技法。");
            sb.AppendLine();
            sb.AppendLine("  步骤 5 - 空间构建 (Reverb & Delay)");
            sb.AppendLine("  · 新建 FX 发送轨 (Send/Return)，而非直接 Insert 在音轨上。");
            sb.AppendLine("    原因：多轨共享同一个混响可以创造“同一空间”的凝聚感，且节省 CPU。");
            sb.AppendLine("  · 建议建立以下 FX 轨：");
            // Step 5's effects list is the only tempo-dependent part of section 4. The short
            // reverb pre-delay halves the rounded pre-delay: at 120 bpm, 62.5 / 2 = 31.25, which
            // rounds to even and prints 31.2 ms.
            sb.AppendLine($"    - Short Reverb: Room/Ambience, 衰减 0.3-0.8s, 预延迟 {Math.Round(preDelayMs / 2.0, 1)}ms");
            // The main reverb uses the same decay and pre-delay as section 1; at 120 bpm, 1.0 s
            // and 62.5 ms.
            sb.AppendLine($"    - Main Reverb: Plate/Hall, 衰减 {halfSec}s, 预延迟 {preDelayMs}ms");
            // The long reverb prints barSec, 2.0 s at 120 bpm, the same figure the 60–74 band uses
            // as its hall decay.
            sb.AppendLine($"    - Long Reverb: Hall/Cathedral, 衰减 {barSec}s (仅用于特殊效果)");
            sb.AppendLine("    - Short Delay: Slap-Back, 40-120ms, 反馈 0%");
            sb.AppendLine($"    - Sync Delay: 附点八分音符, {Math.Round(noteDotted8Ms, 1)}ms, 反馈 20-40%");
            sb.AppendLine($"    - Ping-Pong Delay: 四分音符, {Math.Round(beatMs, 1)}ms, 反馈 30-50%");
            sb.AppendLine("  · 关键规则：在每个混响 Return 轨上放置 EQ，");
            sb.AppendLine("    低切 300Hz (避免低频浑浊)，高切 8-12kHz (避免高频刺耳)。");
            sb.AppendLine("  · 延迟 Return 轨同理：高切可以让延迟回声逐渐“变暗”，听起来更自然。");
            sb.AppendLine();
            sb.AppendLine("  步骤 6 - 加法 EQ 与音色润色");
            sb.AppendLine("  · 在减法 EQ、压缩、空间都设置完毕后，现在才做加法 EQ。");
            sb.AppendLine("  · 使用带有模拟染色的 EQ 插件（如 Neve 1073、Pultec EQP-1A、SSL E-Channel EQ）。");
            sb.AppendLine("  · 典型操作：人声提升 3kHz 临场感 2-3dB，提升 12kHz 空气感 1-2dB。");
            sb.AppendLine("  · 此时也是添加饱和器/激励器的时机（如 Soundtoys Decapitator, iZotope Exciter）。");
            sb.AppendLine();
            sb.AppendLine("  步骤 7 - 总线处理 (Bus Processing)");
            sb.AppendLine("  · 鼓组 Bus：");
            sb.AppendLine("    - 总线压缩 (SSL G-Bus Comp 或 API 2500)，比率 2:1-4:1，");
            sb.AppendLine("      极慢起音 (30ms)，快释放 (0.1s)，压 1-3dB。这会让整个鼓组“粘合”在一起。");
            sb.AppendLine("    - 平行压缩 (Parallel Compression)：用一条辅助轨做超重压缩，");
            sb.AppendLine("      混入 20-40%，增加密度和“炸裂感”。");
            sb.AppendLine("  · 和声 Bus (吉他+键盘+弦乐)：");
            sb.AppendLine("    - 轻微的总线压缩 (2:1, 慢起慢释, 1-2dB) 让伴奏乐器之间更融合。");
            sb.AppendLine("    - 在此 Bus 上做人声频段 (1-4kHz) 的动态 EQ 避让。");
            sb.AppendLine("  · 人声 Bus (主唱+和声)：");
            sb.AppendLine("    - 如果没有在单轨上做足够的压缩，此处可以做最后一级轻微压缩。");
            sb.AppendLine("    - 确保主唱与和声的音量关系正确——和声通常比主唱低 4-8dB。");
            sb.AppendLine("  · Master 轨 (立体声总线)：");
            sb.AppendLine("    - 总线压缩 (如 SSL Comp): 比率 2:1，极慢起音 (30ms)，快释放。");
            sb.AppendLine("      轻微压 1-2dB 将全曲“粘合”。");
            sb.AppendLine("    - 可以添加 Clipper (如 StandardClip) 在 Limiter 之前做 1dB 的 Soft Clip，");
            sb.AppendLine("      有效提升响度同时比 Limiter 更透明。");
            sb.AppendLine("    - 注意：如果混音会交给专业母带工程师，Master 轨不要挂 Limiter，");
            sb.AppendLine("      只做轻微的总线压缩，导出时留 3-6dB 的头部余量 (Headroom)。");
            sb.AppendLine();
            sb.AppendLine("  步骤 8 - 监听校验与导出");
            sb.AppendLine("  · 单声道兼容性检查 (Mono Compatibility)：");
            sb.AppendLine("    将混音切至 Mono 检听。如果某些乐器突然消失或音量显著下降，");
            sb.AppendLine("    说明存在严重的相位抵消问题。回到对应轨道检查立体声效果器设置。");
            sb.AppendLine("  · 小音箱检查 (Grotbox / 手机扬声器模拟)：");
            sb.AppendLine("    使用 Audreio 或直接用手机播放混音，检查人声和贝斯在小扬声器上的表现。");
            sb.AppendLine("    流行乐的 80% 消费场景是手机和耳机。");
            sb.AppendLine("  · 响度检查：使用 LUFS 表（如 Youlean Loudness Meter, iZotope Insight）");
            // This step refers the reader back to the loudness target printed in section 1, which
            // is why every tempo band carries one.
            sb.AppendLine("    确认集成响度 (Integrated LUFS) 达到目标值（见第1节推荐）。");
            sb.AppendLine("  · 导出格式：");
            sb.AppendLine("    - 分轨 (Stem)：每个 Bus 单独导出为 WAV 48kHz/24bit，供母带工程师使用。");
            sb.AppendLine("    - 混音主带：WAV 48kHz/24bit (或 44.1kHz/24bit)，无抖动 (No Dither)。");
            sb.AppendLine("    - 如果自行制作最终母带：WAV 44.1kHz/16bit + MBIT+ 或 POW-r 1 抖动。");
            sb.AppendLine("    - True Peak 不超过 -1.0 dBTP (流媒体安全标准)。");
            sb.AppendLine();

            // Section 5 inserts only stereoMs; all other lines are fixed.
            sb.AppendLine("【5. 立体声成像与声场构建策略】");
            sb.AppendLine();
            sb.AppendLine("  三维声场概念模型：");
            sb.AppendLine("  混音师需要在三个维度上定位每个声音：");
            sb.AppendLine("  · X 轴 (左/右)：通过声像 (Pan) 控制。");
            sb.AppendLine("  · Y 轴 (上/下)：通过频率分布控制——高频元素感知位置偏“上”，低频偏“下”。");
            sb.AppendLine("  · Z 轴 (前/后)：通过混响量、高频含量和压缩量控制——");
            sb.AppendLine("    干声+压缩+高频丰富 = 近前；湿声+无压缩+高频衰减 = 远后。");
            sb.AppendLine();
            sb.AppendLine("  声像分配黄金法则：");
            sb.AppendLine("  · 中央区域 (C)：人声、底鼓、军鼓中心、贝斯。");
            sb.AppendLine("    这些是混音的“脊柱”，必须坚如磐石地锚定在正中。");
            sb.AppendLine("  · 贝斯低频 Mono 化：150Hz 以下的所有内容必须为纯单声道。");
            sb.AppendLine("    许多立体声贝斯合成器的低频成分在左右声道存在相位差，");
            sb.AppendLine("    使用 Mid/Side EQ 或低频 Mono 化插件 (如 Brainworx bx_digital V3) 处理。");
            sb.AppendLine("  · 对称原则：如果左侧放了一把原声吉他，右侧应该放另一把");
            sb.AppendLine("    (不同录音/不同演奏) 来平衡声场。注意：简单复制并声像反转会导致");
            sb.AppendLine("    Mono 回放时两轨叠加变为 Center，失去宽度效果。");
            sb.AppendLine("  · LCR 极端声像法：将非中心元素直接 Hard Pan 到 100%L 或 100%R，");
            sb.AppendLine("    而不是放在 30%-50% 的中间位置。这是 Michael Brauer 等大师推崇的方法，");
            sb.AppendLine("    能产生极其开阔且清晰的声场。");
            sb.AppendLine();
            sb.AppendLine("  Haas 效应立体声加宽 (基于当前 BPM 计算)：");
            sb.AppendLine("  · 原理：当同一信号在左右声道之间存在 1-30ms 的延迟差时，");
            sb.AppendLine("    人耳会将其感知为“更宽”而非两个独立声源 (Haas/优先效应)。");
            // The 1–30 ms range stated in this line holds only because stereoMs was clamped
            // earlier. Widening or removing the clamp would make the text contradict the printed
            // value.
            sb.AppendLine($"  · 推荐延迟差：{stereoMs}ms (基于当前 BPM 计算，确保在 1-30ms 安全范围内)。");
            sb.AppendLine("  · 使用方法：复制目标音轨，Pan 原轨 100%L，复制轨 100%R，");
            // The same clamped offset is repeated as the delay to set on the duplicated track, so
            // both lines always agree.
            sb.AppendLine($"    在复制轨上延迟 {stereoMs}ms。");
            sb.AppendLine("  · 注意：Haas 效应产生的宽度在 Mono 回放时会出现梳状滤波");
            sb.AppendLine("    (Comb Filtering)。使用前务必检查 Mono 兼容性。");
            sb.AppendLine("    更安全的替代方案：使用 Mid/Side 处理提升 Side 信号 1-3dB。");
            sb.AppendLine();
            sb.AppendLine("  Mid/Side 处理要点：");
            // The mid and side formulas are literal text and are not computed.
            sb.AppendLine("  · Mid (中间信号) = (L+R)/2 — 包含人声、底鼓等中央元素。");
            sb.AppendLine("  · Side (侧边信号) = (L-R)/2 — 包含声像偏移的元素和立体声差异信息。");
            sb.AppendLine("  · 在母带阶段使用 M/S EQ：");
            sb.AppendLine("    - Mid 通道：衰减 200-500Hz 减少中央浑浊，提升 2-5kHz 增加人声临场感。");
            sb.AppendLine("    - Side 通道：提升 8-16kHz 增加“空气感宽度”，低切 150Hz 确保低频纯 Mono。");
            sb.AppendLine();

            // Section 6 is fixed text and does not depend on either input.
            sb.AppendLine("【6. 监听环境校准与听觉疲劳管理】");
            sb.AppendLine();
            sb.AppendLine("  监听音量校准：");
            sb.AppendLine("  · 混音工作监听音量应校准在 79-83 dB SPL C 加权（Bob Katz K-System 标准）。");
            sb.AppendLine("  · 使用 SPL 表（手机 App 如 NIOSH SLM 或专业表）测量聆听位置的声压级。");
            sb.AppendLine("  · 79 dB SPL 对应 K-20 (古典/爵士)，83 dB SPL 对应 K-14 (流行)，");
            sb.AppendLine("    85 dB SPL 对应 K-12 (广播/流媒体)。");
            sb.AppendLine("  · 过高的监听音量会导致 Fletcher-Munson 效应使你误判低频和高频的比例。");
            sb.AppendLine("    简单来说：音量越大，低频和高频听起来就越“多”——");
            sb.AppendLine("    导致你在正常音量下回听时发现低频和高频不足。");
            sb.AppendLine();
            sb.AppendLine("  听觉疲劳管理（决定混音质量的隐藏因素）：");
            sb.AppendLine("  · 每连续工作 45-60 分钟，必须休息 10-15 分钟让耳朵“重置”。");
            sb.AppendLine("  · 在高强度 EQ/压缩调整中，每 20 分钟做一次 A/B 对比（Bypass 所有效果），");
            sb.AppendLine("    防止“渐进式偏差”——即你以为在改善，实际上在逐步恶化。");
            sb.AppendLine("  · 每次混音 Session 结束后，第二天用“新鲜耳朵”重新审听。");
            sb.AppendLine("    你会惊讶地发现昨天认为完美的平衡今天听起来可能有明显问题。");
            sb.AppendLine("  · 不要在夜间长时间混音后做最终决策。夜间听觉敏感度下降，");
            sb.AppendLine("    你可能会过度提升高频来补偿（这是许多“业余”混音高频过亮的原因之一）。");
            sb.AppendLine();
            sb.AppendLine("  多系统检验清单：");
            sb.AppendLine("  · 工作室监听音箱 (近场)");
            sb.AppendLine("  · 封闭式耳机 (如 Audio-Technica ATH-M50x / Beyerdynamic DT770)");
            sb.AppendLine("  · 开放式耳机 (如 Sennheiser HD600 / HD650)");
            sb.AppendLine("  · 汽车音响 (中频判断的黄金标准)");
            sb.AppendLine("  · 手机扬声器 (人声清晰度/可辨识度测试)");
            sb.AppendLine("  · 蓝牙耳机 (AirPods 等——大量消费者使用的设备)");
            sb.AppendLine("  · 便宜的桌面音箱 (模拟消费者真实场景)");
            sb.AppendLine("  · 如果你的混音在以上所有系统中都“基本可以接受”，那它就是一个好混音。");
            sb.AppendLine();

            // Section 7 is fixed text and does not depend on either input.
            sb.AppendLine("【7. 参考曲目方法论 (Reference Track Methodology)】");
            sb.AppendLine();
            sb.AppendLine("  为什么需要参考曲目？");
            sb.AppendLine("  · 人类的听觉记忆极其短暂且不可靠。在没有参照物的情况下，");
            sb.AppendLine("    你无法判断自己的低频是“太多”还是“刚好”，高频是“太亮”还是“标准”。");
            sb.AppendLine("  · 参考曲目提供了一个经过专业母带处理的“真理基准”(Ground Truth)。");
            sb.AppendLine();
            sb.AppendLine("  如何选择参考曲目？");
            sb.AppendLine("  · 选择与你的作品相同流派、相似编曲密度、发行年代接近的商业发行曲目。");
            sb.AppendLine("  · 必须使用无损格式 (WAV/FLAC)，不要使用 MP3/AAC 压缩格式。");
            sb.AppendLine("  · 推荐选择 2-3 首参考曲目，分别对标：");
            sb.AppendLine("    - 频率平衡 (整体音色方向)");
            sb.AppendLine("    - 人声处理 (压缩感、空间感、亮度)");
            sb.AppendLine("    - 低频处理 (底鼓/贝斯的比例和冲击力)");
            sb.AppendLine();
            sb.AppendLine("  如何使用参考曲目？");
            sb.AppendLine("  · 将参考曲目导入 DAW 的一条独立轨道，路由至 Master 输出。");
            sb.AppendLine("  · 关键步骤：使用响度匹配 (Loudness Match)！");
            sb.AppendLine("    参考曲目经过母带处理，通常比你的混音响 6-10dB。");
            sb.AppendLine("    如果不匹配响度直接对比，你会永远觉得参考曲目“更好”——");
            sb.AppendLine("    这只是心理声学中的“响度即好音”(Louder = Better) 偏见。");
            sb.AppendLine("  · 使用 LUFS 表将参考曲目的播放音量降低至与你混音相同的集成响度。");
            sb.AppendLine("  · 建议使用专用插件：iZotope Tonal Balance Control, ADPTR Metric AB,");
            sb.AppendLine("    或 Plugin Alliance bx_meter 进行实时频谱对比。");
            sb.AppendLine("  · 对比频率：每隔 15-20 分钟切换到参考曲目聆听 30 秒，");
            sb.AppendLine("    然后立刻切回自己的混音——你的耳朵会立即告诉你差异在哪里。");
            sb.AppendLine();

            // Section 8 is fixed text; its chain numbering lives inside the strings, and its
            // loudness advice stands apart from the per-band targets in section 1.
            sb.AppendLine("【8. 母带处理基础 (DIY Mastering Chain)】");
            sb.AppendLine();
            sb.AppendLine("  免责声明：专业母带处理需要经过声学处理的房间和经验丰富的工程师。");
            sb.AppendLine("  以下链路仅适用于独立制作人/卧室制作者的自主母带流程。");
            sb.AppendLine();
            sb.AppendLine("  推荐信号链路（按顺序插入 Master 轨）：");
            sb.AppendLine();
            sb.AppendLine("  1. 频谱分析与响度监控 (仅监测，不处理)");
            sb.AppendLine("     · 推荐：iZotope Insight 2, Youlean Loudness Meter 2 (免费)");
            sb.AppendLine("     · 作用：实时显示频谱分布、LUFS 值、True Peak、相位关联度。");
            sb.AppendLine();
            sb.AppendLine("  2. 线性相位 EQ (Linear Phase EQ)");
            sb.AppendLine("     · 推荐：FabFilter Pro-Q3 (切换至 Linear Phase 模式)");
            sb.AppendLine("     · 使用原则：做极温和的宽域调整 (Q < 1.0)，每个节点不超过 ±2dB。");
            sb.AppendLine("     · 典型操作：高频 Shelf 提升 0.5-1dB (12kHz+) 增加亮度/空气感，");
            sb.AppendLine("       中低频衰减 0.5-1dB (200-400Hz) 减少浑浊，");
            sb.AppendLine("       低频 Shelf 提升 0.5-1dB (60Hz) 增加重量感。");
            sb.AppendLine("     · 如果你发现需要超过 2dB 的调整，问题出在混音阶段——回去修混音。");
            sb.AppendLine();
            sb.AppendLine("  3. 多频段压缩 (Multiband Compressor) [可选]");
            sb.AppendLine("     · 推荐：FabFilter Pro-MB, iZotope Ozone Dynamics");
            sb.AppendLine("     · 频段划分建议：Low (< 120Hz) / Low-Mid (120-500Hz) / ");
            sb.AppendLine("       Mid (500Hz-4kHz) / High (> 4kHz)");
            sb.AppendLine("     · 每个频段压缩量不超过 2dB。主要目的是让四个频段的动态更加一致。");
            sb.AppendLine("     · 多频段压缩是最容易“搞坏”母带的工具。如果不确定，不要用。");
            sb.AppendLine();
            sb.AppendLine("  4. 立体声成像 (Stereo Imaging)");
            sb.AppendLine("     · 推荐：iZotope Ozone Imager (免费版), Brainworx bx_digital V3");
            sb.AppendLine("     · 操作：低频段 (< 150Hz) 收窄至纯 Mono，高频段适度加宽 (不超过 120%)。");
            sb.AppendLine("     · 使用相位关联表监控：数值应始终大于 0。若接近 0 或为负值，说明加宽过度。");
            sb.AppendLine();
            sb.AppendLine("  5. 饱和器 / Soft Clipper [可选]");
            sb.AppendLine("     · 推荐：StandardClip, Kazrog KClip 3, FabFilter Saturn 2");
            sb.AppendLine("     · 在 Limiter 之前做 0.5-1.5dB 的 Soft Clipping。");
            sb.AppendLine("     · 作用原理：Soft Clipper 削平瞬态峰值的方式比 Limiter 更透明，");
            sb.AppendLine("       同时添加谐波使声音听起来更“厚”。这允许 Limiter 做更少的工作。");
            sb.AppendLine();
            sb.AppendLine("  6. 限幅器 (True Peak Limiter)");
            sb.AppendLine("     · 推荐：FabFilter Pro-L 2, iZotope Ozone Maximizer");
            sb.AppendLine("     · True Peak 天花板设为 -1.0 dBTP（流媒体安全标准，留出编码裕量）。");
            sb.AppendLine("     · 增益衰减 (Gain Reduction) 控制在 2-4dB 以内。");
            sb.AppendLine("     · 算法选择：");
            sb.AppendLine("       - 透明 (Transparent)：Pop/Classical —— 尽量不可闻");
            sb.AppendLine("       - 激进 (Aggressive)：EDM/Hip-Hop —— 允许轻微失真以换取额外响度");
            sb.AppendLine();
            sb.AppendLine("  7. 抖动 (Dithering)");
            sb.AppendLine("     · 必须放在 Master 链路的绝对最后一环。");
            sb.AppendLine("     · 原理：在将 24-bit/32-bit 浮点音频降位至 16-bit (CD 标准) 时，");
            sb.AppendLine("       加入极微量的低电平白噪声，以掩蔽量化失真 (Quantization Error)。");
            sb.AppendLine("     · 规则：如果最终导出 24-bit 格式，不加 Dither。如果导出 16-bit，必须加 Dither。");
            sb.AppendLine();

            // Section 9 is the last block and, unlike the sections before it, has no trailing
            // blank line, so the returned text ends directly after its final row.
            sb.AppendLine("【9. 乐器压缩参数速查表 (Compression Cheat Sheet)】");
            sb.AppendLine("  底鼓 (Kick): 起音 10-30ms (保留瞬态打击感), 释放 50ms, 比率 4:1, 压 3-6dB");
            sb.AppendLine("  军鼓 (Snare): 起音 5-15ms, 释放 100-200ms, 比率 4:1-6:1, 压 3-6dB");
            sb.AppendLine("  贝斯 (Bass): 起音中等/慢, 释放快, 比率 4:1, 压 4-8dB (重压以稳定低频根基)");
            sb.AppendLine("  人声 (Vocal): 起音快 (<5ms 削峰) 或 中等 (平滑起伏), 释放依律动而定, 比率 2:1-4:1");
            sb.AppendLine("  原声吉他: 起音极快 (控制拨片声), 释放快, 比率 3:1-4:1, 压 2-4dB");
            sb.AppendLine("  电吉他/合成器: 起音慢 (保留起音动态), 释放根据和弦时值长短, 比率 2:1, 压 1-3dB");

            // Returns the accumulated guide. The builder is local to the call, so each call starts
            // empty and concurrent calls share no state.
            return sb.ToString();
        }
    }
}
