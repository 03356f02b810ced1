/*
 * Drives the Inspector form of the Turkish_Braille_Editor_Inspector assembly under xUnit. Open
 * creates it by reflection and Find picks controls by text or accessible name. Buttons are clicked
 * and Until pumps messages until results appear, while the non-public Analyze, ShowError and
 * ProcessCmdKey are reached by reflection. Some tests rely on xmessage, xclip, mono or a fake
 * espeak-ng; the xmessage windows, the fake's folder and the PATH change are undone in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

public class InspectorTests {
  static string Home = AppDomain.CurrentDomain.BaseDirectory;

  static Form Open() {
    // With this context, continuations of the form's tasks are posted back to this thread and run
    // while Until pumps messages.
    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    Form form = (Form)Activator.CreateInstance(Type.GetType("Inspector, Turkish_Braille_Editor_Inspector"));
    form.Show();
    Application.DoEvents();
    return form;
  }
  static void Until(Func<bool> done) {
    Stopwatch watch = Stopwatch.StartNew();
    // Polls every 20 ms, pumping Windows Forms messages between checks, and fails the test with
    // "zaman aşımı" once 30 seconds have passed.
    while (!done()) { Assert.True(watch.Elapsed.TotalSeconds < 30, "zaman aşımı"); Application.DoEvents(); Thread.Sleep(20); }
  }
  static IEnumerable<Control> All(Control root) { return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))); }
  /// <summary>
  /// With no name, the first control of the type wins; otherwise Text must match exactly or
  /// AccessibleName must start with name. First throws when nothing matches.
  /// </summary>
  static T Find<T>(Form form, string name = null) where T : Control { return All(form).OfType<T>().First(c => name == null || c.Text == name || (c.AccessibleName ?? "").StartsWith(name)); }
  /// <summary>
  /// Only non-public instance methods are found, so a public method of that name gives null and the
  /// call then fails.
  /// </summary>
  static object Invoke(Form form, string method, params object[] args) { return form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args); }
  /// <summary>
  /// Each table row becomes its first two cells joined by one space, such as "ğ 126".
  /// </summary>
  static List<string> Rows(Form form) { return Find<DataGridView>(form).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value+" "+r.Cells[1].Value).ToList(); }
  static string Report(Form form) { return Find<TextBox>(form, "Ayrıntılı metin raporu").Text; }
  static List<string> Refresh(Form form, string title) {
    ComboBox windows = Find<ComboBox>(form, "Açık editör penceresi");
    Until(() => { Find<Button>(form, "Pencereleri &yenile").PerformClick(); return windows.Items.Cast<object>().Any(i => i.ToString() == title); });
    windows.SelectedItem = windows.Items.Cast<object>().First(i => i.ToString() == title);
    return windows.Items.Cast<object>().Select(i => i.ToString()).ToList();
  }
  static List<string> Preview(Form form, int mode, string text) {
    Find<TextBox>(form, "İsteğe bağlı metin").Text = text;
    Find<ComboBox>(form, "Yapıştırma yorumlama biçimi").SelectedIndex = mode;
    Find<Button>(form, "Yapıştırılanı &önizle").PerformClick();
    Until(() => Report(form).Length > 0);
    return Rows(form);
  }
  // As the file button does: Analyze with the request, ShowError on a failure.
  static void Inspect(Form form, Dictionary<string,object> request) {
    Task task = (Task)Invoke(form, "Analyze", request);
    Until(() => task.IsCompleted);
    // Task.Exception wraps the failure in an AggregateException; its inner exception is what
    // ShowError receives.
    if (task.IsFaulted) Invoke(form, "ShowError", task.Exception.InnerException);
  }
  static Dictionary<string,object> FileRequest(string file, string page = "1", string height = "", string expected = "") {
    // Profile and diameter are fixed; the empty default height is what the STL test uses to make
    // the request fail.
    return new Dictionary<string,object> { { "file", file }, { "expected", expected }, { "profile", "text" }, { "page", page }, { "height", height }, { "diameter", "1.5" } };
  }

  [Fact]
  public void RefreshListsOtherWindowsButNotItsOwn() {
    Process xmessage = Process.Start("xmessage", "-title \"Deneme editoru\" merhaba");
    try {
      Form form = Open();
      Assert.DoesNotContain(form.Text, Refresh(form, "Deneme editoru"));
      form.Close();
    } finally { xmessage.Kill(); }
  }

  [Theory]
  [InlineData(0, "Ağ 12", "A 46|1;ğ 126;boşluk boş;1 3456|1;2 12")]
  [InlineData(2, "Ağ 12", "A 1;ğ 126;boşluk boş;1 2;2 23")]
  [InlineData(3, "⠁⠃ ⣿x", "⠁ 1;⠃ 12;boşluk boş;⣿ 12345678")]
  public void PastedPreviewGivesTheCellsOfTheChosenMode(int mode, string text, string rows) {
    Form form = Open();
    Assert.Equal(rows.Split(';'), Preview(form, mode, text));
    form.Close();
  }

  [Fact]
  public void EmptyPasteGivesNoRows() {
    Form form = Open();
    Assert.Empty(Preview(form, 0, ""));
    Assert.EndsWith("Seçimde gösterilecek Braille hücresi bulunamadı.", Report(form));
    form.Close();
  }

  [Fact]
  public void KeysMoveBetweenTableAndReport() {
    Form form = Open();
    Invoke(form, "ProcessCmdKey", new Message(), Keys.Alt | Keys.T);
    Assert.IsType<DataGridView>(form.ActiveControl);
    Invoke(form, "ProcessCmdKey", new Message(), Keys.Alt | Keys.R);
    Assert.Same(Find<TextBox>(form, "Ayrıntılı metin raporu"), form.ActiveControl);
    form.Close();
  }

  [Fact]
  public void SpeakSendsTheChosenRowToEspeakAndStopEndsIt() {
    string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, path = Environment.GetEnvironmentVariable("PATH");
    // The fake espeak-ng writes its process id and its standard input to files next to itself,
    // then execs sleep so that the same id stays alive until it is stopped.
    File.WriteAllText(Path.Combine(folder, "espeak-ng"), "#!/bin/sh\necho $$ > \"$0.pid\"\ncat > \"$0.txt\"\nexec sleep 60\n");
    Process.Start("chmod", "+x " + folder + "/espeak-ng").WaitForExit();
    Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
    try {
      Form form = Open();
      Preview(form, 0, "xA");
      DataGridView cells = Find<DataGridView>(form);
      // Row 0 is "x", so row 1 is "A", spoken as the source, then the dots of each cell spaced
      // out, with cells separated by commas.
      cells.CurrentCell = cells.Rows[1].Cells[0];
      Find<Button>(form, "Seçili satırı &seslendir").PerformClick();
      string spoken = Path.Combine(folder, "espeak-ng.txt");
      Until(() => File.Exists(spoken) && File.ReadAllText(spoken).Length > 0);
      Assert.Equal("A: 4 6, 1", File.ReadAllText(spoken));
      // /proc/<pid> exists while the sleeping process lives; the stop button must make it
      // disappear.
      string process = "/proc/" + File.ReadAllText(Path.Combine(folder, "espeak-ng.pid")).Trim();
      Assert.True(Directory.Exists(process));
      Find<Button>(form, "Sesi &durdur").PerformClick();
      Until(() => !Directory.Exists(process));
      form.Close();
    } finally { Environment.SetEnvironmentVariable("PATH", path); Directory.Delete(folder, true); }
  }

  [Fact]
  public void CaptureSendsThePrimarySelectionOfTheChosenWindow() {
    Process xmessage = Process.Start("xmessage", "-title Secim merhaba");
    Process xclip = Process.Start(new ProcessStartInfo("xclip", "-i -selection primary") { UseShellExecute = false, RedirectStandardInput = true });
    byte[] text = Encoding.UTF8.GetBytes("Iğdır 7");
    xclip.StandardInput.BaseStream.Write(text, 0, text.Length);
    xclip.StandardInput.Close();
    xclip.WaitForExit();
    try {
      Form form = Open();
      Refresh(form, "Secim");
      object item = Find<ComboBox>(form, "Açık editör penceresi").SelectedItem;
      // Capture runs as a separate mono process given --capture and the window's handle, read by
      // reflection from the item's Handle field; its output is a JSON request.
      ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Home, "Turkish_Braille_Editor_Inspector.exe") + "\" --capture " + ((IntPtr)item.GetType().GetField("Handle").GetValue(item)).ToInt64()) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
      Process capture = Process.Start(info);
      Dictionary<string,object> request = new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(capture.StandardOutput.ReadToEnd());
      // end 7 is the length of "Iğdır 7".
      Assert.Equal(new object[] { "Iğdır 7", 0, 7, "bilinmiyor veya karışık" }, new[] { "text", "start", "end", "font" }.Select(k => request[k]));
      Inspect(form, request);
      Assert.Equal(new[] { "I 46|35", "ğ 126", "d 145", "ı 35", "r 1235", "boşluk boş", "7 3456|1245" }, Rows(form));
      form.Close();
    } finally { xmessage.Kill(); }
  }

  [Fact]
  public void InspectWithoutWindowAsksForOne() {
    Form form = Open();
    Find<ComboBox>(form, "Açık editör penceresi").Items.Clear();
    Find<Button>(form, "&Seçili metni incele").PerformClick();
    Until(() => Report(form).Length > 0);
    Assert.Equal("İnceleme yapılamadı: Bir editör penceresi seçin.", Report(form));
    form.Close();
  }

  [Fact]
  public void SelectionInsideANumberKeepsItsNumberSign() {
    Form form = Open();
    // Start 3 and end 7 select "23+4" inside "123". Because the number opened before the
    // selection, a shared number-sign row comes first, and the 4 after "+" needs its own sign.
    Inspect(form, new Dictionary<string,object> { { "text", "x 123+4" }, { "start", 3 }, { "end", 7 }, { "font", "Turkce Braille Matematik" }, { "mode", "auto" } });
    Assert.Equal(new[] { "sayı işareti (ortak hücre) 3456", "2 23", "3 25", "+ 346", "4 3456|256" }, Rows(form));
    form.Close();
  }

  [Fact]
  public void SvgDotsAreReadAndComparedWithTheExpectedText() {
    string svg = Path.Combine(Path.GetTempPath(), "ab.svg");
    // Dots at (10,10), (16,10) and (16,12.5) form one cell with dot 1 and one with dots 1 and 2,
    // the single line of "ab".
    File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg'><circle cx='10' cy='10' r='0.75'/><circle cx='16' cy='10' r='0.75'/><ellipse cx='16' cy='12.5' rx='0.75' ry='0.75'/></svg>");
    Form form = Open();
    Inspect(form, FileRequest(svg, expected: "ab"));
    Assert.Equal("Dosya konumu", Find<DataGridView>(form).Columns[0].HeaderText);
    Assert.Equal(new[] { "Satır 1 1|12" }, Rows(form));
    Assert.Contains("aynı", Find<TextBox>(form, "Sonuç özeti").Text);
    Inspect(form, FileRequest(svg, expected: "ac"));
    Assert.Contains("satır 1, hücre 2: beklenen ⠉ (14), okunan ⠃ (12)", Find<TextBox>(form, "Sonuç özeti").Text);
    form.Close();
  }

  [Fact]
  public void StlDotsAboveTheCutAreReadWithYUp() {
    StringBuilder stl = new StringBuilder("solid plate\n");
    Action<double, double, double, double, double> triangle = (x, y, z, dx, dy) => stl.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
      "facet normal 0 0 1\nouter loop\nvertex {0} {1} {2}\nvertex {3} {1} {2}\nvertex {0} {4} {2}\nendloop\nendfacet\n", x, y, z, x + dx, y + dy);
    triangle(0, 0, 0, 20, 12); triangle(0, 0, 1, 20, 12);
    foreach (double[] dot in new[] { new[] { 2, 8.0 }, new[] { 8, 8.0 }, new[] { 8, 5.5 } })
      for (int i = 0; i < 4; i++) triangle(dot[0] - 0.4 + (i % 2) * 0.4, dot[1] - 0.4 + (i / 2) * 0.4, 1.6, 0.4, 0.4);
    string file = Path.Combine(Path.GetTempPath(), "ab.stl");
    File.WriteAllText(file, stl + "endsolid plate\n");
    Form form = Open();
    // A cut 1.2 above the lowest z keeps only the dot vertices and leaves out both plate faces.
    Inspect(form, FileRequest(file, height: "1.2"));
    Assert.Equal(new[] { "Satır 1 1|12" }, Rows(form));
    Inspect(form, FileRequest(file));
    Assert.Equal("İnceleme yapılamadı: 3D dosyası için kesit yüksekliği bir sayı olmalı.", Report(form));
    form.Close();
  }

  [Fact]
  public void PdfPageMustBeAPositiveWholeNumber() {
    Form form = Open();
    // x.pdf is never created; page 0 must be rejected with the page-number message and leave the
    // table empty.
    Inspect(form, FileRequest(Path.Combine(Path.GetTempPath(), "x.pdf"), page: "0"));
    Assert.Equal("İnceleme yapılamadı: PDF sayfa numarası 1 veya daha büyük bir tam sayı olmalı.", Report(form));
    Assert.Empty(Rows(form));
    form.Close();
  }
}
