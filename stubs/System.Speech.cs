// Stand-in for System.Speech, which Mono lacks: SpeechSynthesizer speaks through espeak-ng's Turkish voice.
using System;
using System.Diagnostics;
using System.Text;

namespace System.Speech.Synthesis {
  public class Prompt {}
  public sealed class SpeechSynthesizer : IDisposable {
    Process speaking;
    public Prompt SpeakAsync(string text) {
      ProcessStartInfo info = new ProcessStartInfo("espeak-ng", "-v tr") { UseShellExecute=false, RedirectStandardInput=true };
      speaking = Process.Start(info);
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      speaking.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
      speaking.StandardInput.Close();
      return new Prompt();
    }
    /// <summary>
    /// Kills only the newest espeak-ng; System.Speech cancels every queued and current prompt.
    /// </summary>
    public void SpeakAsyncCancelAll() { try { if (speaking!=null && !speaking.HasExited) speaking.Kill(); } catch (InvalidOperationException) {} }
    public void Dispose() { SpeakAsyncCancelAll(); }
  }
}
