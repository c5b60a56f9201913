using System;
using System.IO;

namespace BRIVIREN.UsbAnalyzer.Tests
{
    /// <summary>
    /// Makes a fresh folder the current directory, where the program keeps its temporary files,
    /// and goes back to the previous one when disposed.
    /// </summary>
    public sealed class TempDirectory : IDisposable
    {
        private readonly string m_strPrevious = Environment.CurrentDirectory;

        public TempDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "usbanalyzer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string Path { get; private set; }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_strPrevious;
            try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
