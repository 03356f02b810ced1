using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using System.Windows.Forms;
using Microsoft.Win32;

class Inspector : Form {
  delegate bool WindowEnum(IntPtr h, IntPtr p);
  [DllImport("user32.dll")] static extern bool EnumWindows(WindowEnum cb, IntPtr p);
  [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr h);
  [DllImport("user32.dll", CharSet=CharSet.Unicode)] static extern int GetWindowText(IntPtr h, StringBuilder s, int count);
  [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
  [DllImport("kernel32.dll")] static extern IntPtr GetStdHandle(int n);
  [DllImport("kernel32.dll")] static extern bool WriteFile(IntPtr h, byte[] data, int count, out int written, IntPtr overlapped);
  [DllImport("user32.dll")] static extern bool EnumChildWindows(IntPtr parent, WindowEnum cb, IntPtr p);
  [DllImport("user32.dll", CharSet=CharSet.Unicode)] static extern int GetClassName(IntPtr h, StringBuilder name, int count);
  [DllImport("oleacc.dll")] static extern int AccessibleObjectFromWindow(IntPtr h, uint id, ref Guid iid, [MarshalAs(UnmanagedType.Interface)] out object result);
  [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] static extern IntPtr CreateDC(string driver, string device, string output, IntPtr init);
  [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] static extern IntPtr CreateFont(int height, int width, int escapement, int orientation, int weight, uint italic, uint underline, uint strike, uint charset, uint output, uint clip, uint quality, uint pitch, string face);
  [DllImport("gdi32.dll")] static extern IntPtr SelectObject(IntPtr dc, IntPtr obj);
  [DllImport("gdi32.dll")] static extern uint GetFontData(IntPtr dc, uint table, uint offset, [Out] byte[] data, uint length);
  [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] static extern int GetTextFace(IntPtr dc, int count, StringBuilder face);
  [DllImport("gdi32.dll")] static extern bool DeleteObject(IntPtr obj);
  [DllImport("gdi32.dll")] static extern bool DeleteDC(IntPtr dc);
  /// <summary>
  /// Raised limit, in characters, for large analyzer replies.
  /// </summary>
  static JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 16000000 };
  static string Home = AppDomain.CurrentDomain.BaseDirectory;
  ComboBox windows = new ComboBox(), mode = new ComboBox();
  TextBox pasted = new TextBox(), report = new TextBox(), summary = new TextBox(), pdfPage = new TextBox { Text="1" }, cutHeight = new TextBox(), dotDiameter = new TextBox { Text="1.5" };
  DataGridView cells = new DataGridView();
  Button inspect = new Button();
  class WindowItem { public IntPtr Handle; public string Title; public override string ToString() { return Title; } }
  List<Dictionary<string,object>> rows = new List<Dictionary<string,object>>();
  SpeechSynthesizer speech;
  static Control Labelled(FlowLayoutPanel panel, string label, Control c) {
    panel.Controls.Add(new Label { Text = label, AutoSize = true });
    // The label text doubles as the accessible name, so screen readers announce the same wording.
    c.AccessibleName = label; c.Width = 780;
    panel.Controls.Add(c);
    return c;
  }

  public Inspector() {
    Text = "Türkçe Braille Seçim Denetleyicisi 0.7.0";
    Width = 850; Height = 980;
    FlowLayoutPanel panel = new FlowLayoutPanel { Dock=DockStyle.Fill, FlowDirection=FlowDirection.TopDown, WrapContents=false, AutoScroll=true, Padding=new Padding(12) };
    Controls.Add(panel);
    panel.Controls.Add(new Label { Text = "Editörde metni seçin. Buradan pencereyi seçip İncele'ye basın. Belgede değişiklik yapılmaz.", AutoSize = true });
    windows.DropDownStyle=ComboBoxStyle.DropDownList; Labelled(panel, "Açık editör penceresi", windows);
    Button refreshWindows = new Button { Text="Pencereleri &yenile", Width=200 };
    refreshWindows.Click += delegate { RefreshWindows(); }; panel.Controls.Add(refreshWindows);
    inspect.Text="&Seçili metni incele"; inspect.Width=200;
    inspect.Click += async delegate { await CaptureEditor(); };
    panel.Controls.Add(inspect);
    pasted.Multiline=true; pasted.Height=55; Labelled(panel, "İsteğe bağlı metin — yapıştırma önizlemesi veya dosya için beklenen metin", pasted);
    mode.DropDownStyle=ComboBoxStyle.DropDownList;
    mode.Items.AddRange(new object[] { "Metin fontu ile önizle", "Matematik fontu ile önizle", "Kod fontu ile önizle", "Unicode Braille hücrelerini oku" });
    mode.SelectedIndex=0; Labelled(panel, "Yapıştırma yorumlama biçimi", mode);
    Button pastedPreview = new Button { Text="Yapıştırılanı &önizle", Width=200 };
    pastedPreview.Click += async delegate {
      try {
        // The index into this array must follow the item order in the mode list.
        await Analyze(new Dictionary<string,object> { { "text", pasted.Text }, { "mode", new[] { "text", "math", "code", "unicode" }[mode.SelectedIndex] }, { "font", "Elle seçildi" } });
      } catch (Exception ex) { ShowError(ex); }
    };
    panel.Controls.Add(pastedPreview);
    Labelled(panel, "PDF: okunacak sayfa numarası", pdfPage);
    Labelled(panel, "3D: zemin üstünde kesit Z yüksekliği (3MF: mm; STL: dosya birimi)", cutHeight);
    Labelled(panel, "3D: tasarım nokta çapı (3MF: mm; STL: dosya birimi)", dotDiameter);
    Button inspectFile = new Button { Text="Dosya incele (Alt+&V)", Width=200 };
    inspectFile.Click += async delegate {
      using (OpenFileDialog dialog = new OpenFileDialog()) {
        dialog.Title="Braille dosyası seçin";
        dialog.Filter="Desteklenen dosyalar|*.svg;*.pdf;*.png;*.jpg;*.jpeg;*.stl;*.3mf|SVG|*.svg|PDF|*.pdf|Görüntü|*.png;*.jpg;*.jpeg|3D model|*.stl;*.3mf"; dialog.CheckFileExists=true; dialog.Multiselect=false;
        if (dialog.ShowDialog(this)!=DialogResult.OK) return;
        try {
          // Files over 40,000,000 bytes are rejected before anything is sent to the analyzer.
          if (new FileInfo(dialog.FileName).Length>40000000L) throw new Exception("Dosya en fazla 40 MB olabilir.");
          inspectFile.Enabled=false;
          // The profile uses the same index-to-name mapping as the pasted preview, and page,
          // height and diameter are passed as raw text.
          await Analyze(new Dictionary<string,object> { { "file", dialog.FileName }, { "expected", pasted.Text }, { "profile", new[] { "text", "math", "code", "unicode" }[mode.SelectedIndex] }, { "page", pdfPage.Text }, { "height", cutHeight.Text }, { "diameter", dotDiameter.Text } });
        } catch (Exception ex) { ShowError(ex); } finally { inspectFile.Enabled=true; }
      }
    };
    panel.Controls.Add(inspectFile);
    summary.ReadOnly=true; summary.Multiline=true; summary.Height=40;
    Labelled(panel, "Sonuç özeti", summary);
    cells.Height=180; cells.ReadOnly=true; cells.AllowUserToAddRows=false; cells.AllowUserToDeleteRows=false; cells.AllowUserToOrderColumns=false; cells.RowHeadersVisible=false; cells.MultiSelect=false; cells.SelectionMode=DataGridViewSelectionMode.CellSelect;
    cells.StandardTab=true; cells.AutoSizeRowsMode=DataGridViewAutoSizeRowsMode.AllCells; cells.DefaultCellStyle.WrapMode=DataGridViewTriState.True; cells.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;
    cells.Columns.Add("source", "Kaynak"); cells.Columns.Add("dots", "Braille (nokta dizisi)"); cells.Columns.Add("ascii", "Braille ASCII");
    cells.Columns[0].FillWeight=15; cells.Columns[1].FillWeight=40; cells.Columns[2].FillWeight=45;
    foreach (DataGridViewColumn column in cells.Columns) column.SortMode=DataGridViewColumnSortMode.NotSortable;
    Labelled(panel, "Karşılık tablosu — oklarla satır ve sütun değiştirin; Tab ile tablodan çıkın", cells);
    cells.AccessibleName="Braille karşılık tablosu"; cells.AccessibleDescription="Kaynak, Braille nokta dizisi ve Braille ASCII sütunları. Ok tuşlarıyla gezinilir. Alt T tabloya, Alt R metin raporuna gider.";
    panel.Controls.Add(new Label { Text="Alt+T: tablo. Alt+R: metin raporu. Her satır bir kaynak; dikey çizgi hücreleri ayırır.", AutoSize=true });
    Button speak = new Button { Text="Seçili satırı &seslendir", Width=200 };
    speak.Click += delegate {
      try {
        if (cells.CurrentRow==null) return;
        // The synthesizer is created on first use, and earlier speech is cancelled so utterances
        // never overlap.
        if (speech==null) speech=new SpeechSynthesizer(); speech.SpeakAsyncCancelAll(); speech.SpeakAsync((string)cells.CurrentRow.Tag);
      } catch (Exception ex) { ShowError(ex); }
    };
    panel.Controls.Add(speak);
    Button stopSpeech = new Button { Text="Sesi &durdur", Width=200 };
    stopSpeech.Click += delegate { if (speech!=null) speech.SpeakAsyncCancelAll(); };
    panel.Controls.Add(stopSpeech);
    report.Multiline=true; report.ReadOnly=true; report.ScrollBars=ScrollBars.Both; report.Height=180;
    Labelled(panel, "Ayrıntılı metin raporu — Alt+R; tabloya dönmek için Alt+T", report);
    Shown += delegate { RefreshWindows(); };
    FormClosed += delegate { if (speech!=null) speech.Dispose(); };
  }

  protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
    // Handled at form level so these shortcuts work from any control.
    if (keyData==(Keys.Alt|Keys.T)) { ActiveControl=cells; cells.Focus(); return true; }
    if (keyData==(Keys.Alt|Keys.R)) { ActiveControl=report; report.Focus(); return true; }
    return base.ProcessCmdKey(ref msg, keyData);
  }

  void RefreshWindows() {
    windows.Items.Clear();
    EnumWindows(delegate(IntPtr h, IntPtr p) {
      uint pid; GetWindowThreadProcessId(h, out pid);
      StringBuilder title = new StringBuilder(1024);
      GetWindowText(h, title, title.Capacity);
      // Windows of this process, invisible windows and untitled windows are left out.
      if (IsWindowVisible(h) && pid!=Process.GetCurrentProcess().Id && title.Length>0)
        windows.Items.Add(new WindowItem { Handle=h, Title=title.ToString() });
      return true;
    }, IntPtr.Zero);
    if (windows.Items.Count>0) windows.SelectedIndex=0;
  }

  void ShowError(Exception ex) {
    cells.Rows.Clear(); summary.Text="İnceleme yapılamadı.";
    report.Text="İnceleme yapılamadı: "+ex.Message; report.Focus();
  }

  static async Task<string> Run(string file, string args, string input) {
    ProcessStartInfo info = new ProcessStartInfo(file, args);
    info.UseShellExecute=false; info.CreateNoWindow=true; info.RedirectStandardInput=true; info.RedirectStandardOutput=true; info.RedirectStandardError=true;
    info.StandardOutputEncoding=Encoding.UTF8; info.StandardErrorEncoding=Encoding.UTF8; info.WorkingDirectory=Home;
    using (Process process=Process.Start(info)) {
      // Both output streams start draining before any input is written or the wait begins, so the
      // child cannot block on a full pipe while this side waits for it to exit.
      Task<string> output=process.StandardOutput.ReadToEndAsync();
      Task<string> error=process.StandardError.ReadToEndAsync();
      if (input!=null) { byte[] bytes=Encoding.UTF8.GetBytes(input); await process.StandardInput.BaseStream.WriteAsync(bytes,0,bytes.Length); }
      // Standard input is closed even when there is no input, so the child sees end of input
      // instead of waiting.
      process.StandardInput.Close();
      Task wait=Task.Run(delegate { process.WaitForExit(); });
      // After 20 seconds the child is killed and the call fails. Once the timeout wins, the output
      // tasks are never awaited.
      if (await Task.WhenAny(wait, Task.Delay(20000))!=wait) { try { process.Kill(); } catch {} throw new Exception("Editör veya çözümleyici 20 saniye içinde yanıt vermedi."); }
      string text=await output; string failure=await error;
      // A nonzero exit code becomes an exception carrying stderr, or a fixed message when stderr
      // is empty.
      if (process.ExitCode!=0) throw new Exception(failure.Length>0 ? failure : "Yardımcı program çalışmadı.");
      return text;
    }
  }

  static Dictionary<string,object> Request(string text, int start, int end, string font) {
    // Counts Unicode code points rather than UTF-16 units, so a surrogate pair counts as one. For
    // "a😀b" with start 3, the prefix "a😀" is three UTF-16 units but yields 2.
    Func<string,int> units=delegate(string s) { int u=0; for (int i=0;i<s.Length;i++,u++) if (char.IsHighSurrogate(s[i]) && i+1<s.Length && char.IsLowSurrogate(s[i+1])) i++; return u; };
    return new Dictionary<string,object> { { "text", text }, { "start", units(text.Substring(0,start)) }, { "end", units(text.Substring(0,end)) }, { "font", font }, { "mode", "auto" }, { "installedPath", Installed(font) }, { "loadedFontSha256", LoadedFontHash(font) } };
  }
  static Dictionary<string,object> CaptureSelection(IntPtr hwnd) {
    uint pid; GetWindowThreadProcessId(hwnd, out pid);
    if (Process.GetProcessById((int)pid).ProcessName.Equals("WINWORD", StringComparison.OrdinalIgnoreCase)) {
      object application=null;
      try {
        object native=null;
        // Enumeration stops at the first "_WwG" child that yields an accessible object. If no
        // child does, native stays null and capture falls through to UI Automation.
        EnumChildWindows(hwnd, delegate(IntPtr h, IntPtr p) {
          StringBuilder cls = new StringBuilder(256);
          GetClassName(h, cls, cls.Capacity);
          if (cls.ToString()=="_WwG") {
            Guid iid=new Guid("00020400-0000-0000-C000-000000000046"); object found;
            // This asks for the window's native object model through IDispatch.
            if (AccessibleObjectFromWindow(h, 0xFFFFFFF0, ref iid, out found)==0) { native=found; return false; }
          }
          return true;
        }, IntPtr.Zero);
        if (native!=null) {
          application=native;
          dynamic word=native;
          dynamic current=word.Selection.Range.Duplicate;
          // A collapsed selection has equal start and end and is rejected.
          if (current.Start==current.End) throw new Exception("Word içinde önce metin seçin.");
          dynamic active=current.Duplicate;
          active.Expand(4);
          string paragraph=active.Text;
          if (paragraph.Length>10000) throw new Exception("Seçim ve paragraf bağlamı 10.000 karakteri aşıyor.");
          string fontName=active.Font.Name as string;
          // An empty or non-string font name is rejected, because the request needs one font for
          // the whole paragraph.
          if (string.IsNullOrEmpty(fontName)) throw new Exception("Paragraf bağlamında birden fazla font var. Tek fontlu bir paragraf seçin veya yapıştırma önizlemesini kullanın.");
          // Offsets are made relative to the start of the expanded paragraph, matching the
          // paragraph text sent with them.
          return Request(paragraph, (int)current.Start-(int)active.Start, (int)current.End-(int)active.Start, fontName);
        }
      } catch (COMException) {
      } finally {
        // The COM reference is released even when reading the selection throws.
        if (application!=null) Marshal.ReleaseComObject(application);
      }
    }
    AutomationElement element=AutomationElement.FromHandle(hwnd);
    AutomationElementCollection candidates=element.FindAll(TreeScope.Subtree, new PropertyCondition(AutomationElement.IsTextPatternAvailableProperty, true));
    Dictionary<string,object> result=null;
    foreach (AutomationElement candidate in candidates) {
      if (candidate.Current.IsPassword) continue;
      TextPattern pattern=(TextPattern)candidate.GetCurrentPattern(TextPattern.Pattern);
      foreach (TextPatternRange selected in pattern.GetSelection()) {
        TextPatternRange original=selected.Clone();
        try {
          // Reading one character past the limit lets a text of 10,001 characters be told apart
          // from one of exactly 10,000.
          string selectedText=selected.GetText(10001);
          if (selectedText.Length==0) continue;
          if (selectedText.Length>10000) throw new Exception("Seçim 10.000 karakteri aşıyor.");
          // This check runs after empty selections are skipped, so only a second non-empty
          // selection fails.
          if (result!=null) throw new Exception("Birden fazla seçim bulundu; hedef editörde tek bir metin seçimi bırakın.");
          var paragraph=selected.Clone();
          paragraph.ExpandToEnclosingUnit(TextUnit.Paragraph);
          // When the selection spans paragraphs, the context end is moved out to the end of the
          // paragraph holding the selection's end.
          var endProbe=selected.Clone();
          endProbe.MoveEndpointByRange(TextPatternRangeEndpoint.Start, selected, TextPatternRangeEndpoint.End);
          endProbe.ExpandToEnclosingUnit(TextUnit.Paragraph);
          if (paragraph.CompareEndpoints(TextPatternRangeEndpoint.End, endProbe, TextPatternRangeEndpoint.End)<0)
            paragraph.MoveEndpointByRange(TextPatternRangeEndpoint.End, endProbe, TextPatternRangeEndpoint.End);
          string context=paragraph.GetText(10001);
          if (context.Length>10000) throw new Exception("Paragraf bağlamı 10.000 karakteri aşıyor.");
          // The start offset is the length of the text from the paragraph start up to the
          // selection start.
          var beforeProbe=paragraph.Clone();
          beforeProbe.MoveEndpointByRange(TextPatternRangeEndpoint.End, selected, TextPatternRangeEndpoint.Start);
          int start=beforeProbe.GetText(10001).Length;
          string fontName=paragraph.GetAttributeValue(TextPattern.FontNameAttribute) as string;
          if (string.IsNullOrEmpty(fontName)) fontName="bilinmiyor veya karışık";
          result=Request(context, start, start+selectedText.Length, fontName);
        } finally {
          // The probes above may move the editor's selection. If exactly one selection remains and
          // it differs from the original, the original is restored.
          var active=pattern.GetSelection();
          if (active.Length==1 && (active[0].CompareEndpoints(TextPatternRangeEndpoint.Start, original, TextPatternRangeEndpoint.Start)!=0 || active[0].CompareEndpoints(TextPatternRangeEndpoint.End, original, TextPatternRangeEndpoint.End)!=0))
            original.Select();
        }
      }
    }
    if (result==null) throw new Exception("Seçili metin alınamadı. Editör seçimi UI Automation ile sunmuyor olabilir. Metni kendiniz kopyalayıp yapıştırma önizlemesini kullanabilirsiniz.");
    return result;
  }
  [STAThread]
  static void Main(string[] args) {
    if (args.Length==2 && args[0]=="--capture") {
      object result; try { result=CaptureSelection(new IntPtr(long.Parse(args[1]))); } catch (Exception ex) { result=new Dictionary<string,object> { { "error", ex.Message } }; }
      // Raw UTF-8 bytes go straight to the standard output handle, which matches the UTF-8
      // decoding that Run sets for the parent.
      byte[] data=Encoding.UTF8.GetBytes(Json.Serialize(result)); int written; WriteFile(GetStdHandle(-11), data, data.Length, out written, IntPtr.Zero);
    } else {
      Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new Inspector());
    }
  }
  /// <summary>
  /// Returns "boş" unchanged and otherwise separates characters with spaces, for example "abc"
  /// becomes "a b c".
  /// </summary>
  static string Spaced(string s) { return s=="boş" ? s : string.Join(" ", s.ToCharArray()); }
  static string LoadedFontHash(string family) {
    // Only these three families are ever hashed, and any other name gives null.
    if (family!="Turkce Braille Metin" && family!="Turkce Braille Matematik" && family!="Turkce Braille Kod") return null;
    IntPtr dc=CreateDC("DISPLAY", null, null, IntPtr.Zero), loaded=IntPtr.Zero, old=IntPtr.Zero;
    try {
      if (dc==IntPtr.Zero) return null;
      loaded=CreateFont(-24,0,0,0,400,0,0,0,1,0,0,0,0,family);
      if (loaded==IntPtr.Zero) return null;
      old=SelectObject(dc,loaded);
      StringBuilder face=new StringBuilder(256);
      GetTextFace(dc,face.Capacity,face);
      // GDI substitutes another face when the family is missing, so a name mismatch returns null
      // instead of hashing the wrong font.
      if (!string.Equals(face.ToString(),family,StringComparison.OrdinalIgnoreCase)) return null;
      // A null buffer only asks for the size. An error value, zero, or more than 16 MiB
      // (16,777,216 bytes) means no hash.
      uint size=GetFontData(dc,0,0,null,0);
      if (size==uint.MaxValue || size==0 || size>16777216) return null;
      byte[] data=new byte[size];
      if (GetFontData(dc,0,0,data,size)!=size) return null;
      using (var sha=System.Security.Cryptography.SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-","").ToLowerInvariant();
    } finally {
      // The previous object is selected back before the font is deleted, so the font is never
      // deleted while it is still selected.
      if (old!=IntPtr.Zero) SelectObject(dc,old);
      if (loaded!=IntPtr.Zero) DeleteObject(loaded);
      if (dc!=IntPtr.Zero) DeleteDC(dc);
    }
  }
  static string Installed(string family) {
    // The current user's fonts are searched before the machine-wide ones, and the first existing
    // file wins.
    foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine }) {
      using (RegistryKey key=root.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts")) {
        if (key==null) continue;
        foreach (string name in key.GetValueNames()) {
          if (name!=family+" (TrueType)" && name!=family+" Regular (TrueType)") continue;
          string file=key.GetValue(name) as string;
          if (file==null) continue;
          // Relative registry entries are resolved against the system Fonts folder.
          if (!Path.IsPathRooted(file)) file=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), file);
          if (File.Exists(file)) return file;
        }
      }
    }
    return null;
  }
  async Task CaptureEditor() {
    try {
      WindowItem item = windows.SelectedItem as WindowItem; if (item==null) throw new Exception("Bir editör penceresi seçin.");
      inspect.Enabled=false;
      // Capture runs in a second copy of this executable with --capture and the window handle. The
      // child always answers with JSON, and failures arrive as an "error" key rather than as an
      // exit code.
      string text=await Run(Application.ExecutablePath, "--capture "+item.Handle.ToInt64(), null);
      Dictionary<string,object> request=Json.Deserialize<Dictionary<string,object>>(text);
      if (request.ContainsKey("error")) throw new Exception(request["error"].ToString());
      await Analyze(request);
    } catch (Exception ex) { ShowError(ex); }
    finally { inspect.Enabled=true; }
  }
  async Task Analyze(Dictionary<string,object> req) {
    string text=await Run(Path.Combine(Home,"analyzer","BrailleAnaliz.exe"),"",Json.Serialize(req));
    Dictionary<string,object> result=Json.Deserialize<Dictionary<string,object>>(text);
    if (result.ContainsKey("error")) throw new Exception(result["error"].ToString());
    // File analyses label the first column as a position in the file instead of a source.
    cells.Columns[0].HeaderText=(req.ContainsKey("svg")||req.ContainsKey("file")) ? "Dosya konumu" : "Kaynak";
    report.Text=result["report"].ToString(); cells.Rows.Clear();
    summary.Text=result.ContainsKey("summary") ? result["summary"].ToString() : "Metin ve fonttan hesaplanan hücreler. Sonuç tablosu için Alt+T.";
    foreach (object item in (ArrayList)result["groups"]) {
      Dictionary<string,object> row=(Dictionary<string,object>)item;
      string source=row["source"].ToString();
      // A lone space is shown as a word so the cell is not visually empty.
      if (source==" ") source="boşluk";
      if (Convert.ToBoolean(row["context"])) source=source+" (ortak hücre)";
      int n=cells.Rows.Add(source, row["dots"], row["ascii"]);
      // The speech text kept in Tag is what the speak button reads aloud.
      cells.Rows[n].Tag=row["speech"].ToString();
    }
    if (cells.Rows.Count>0) {
      cells.CurrentCell=cells.Rows[0].Cells[0];
      ActiveControl=cells;
      cells.Focus();
    }
    else { report.Text+="\r\nSeçimde gösterilecek Braille hücresi bulunamadı."; report.Focus(); }
    // For file analyses, focus ends on the summary, overriding the table focus set above.
    if (req.ContainsKey("svg")||req.ContainsKey("file")) { ActiveControl=summary; summary.Focus(); }
  }
}
