using System.IO;

namespace AudioCalculatorApp.Properties
{
    /// <summary>
    /// 音效资源：Resources\*.wav 作为嵌入资源编译进程序集。
    /// Each property opens a new stream over the WAV data, so every reader starts at the first
    /// byte.
    /// </summary>
    internal static class Resources
    {
        internal static Stream calculation => Open("calculation");
        internal static Stream exit => Open("exit");
        internal static Stream keypress => Open("keypress");
        internal static Stream unit_conversion => Open("unit_conversion");

        private static Stream Open(string name) =>
            typeof(Resources).Assembly.GetManifestResourceStream($"AudioCalculatorApp.Resources.{name}.wav");
    }
}
