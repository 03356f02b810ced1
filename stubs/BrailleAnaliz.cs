// Stand-in for the maker's Braille analyzer (analyzer/BrailleAnaliz.exe), which can't be had: it reads one JSON request
// on stdin and answers one JSON object on stdout with the cells that the Turkce Braille Metin, Matematik and Kod fonts
// give for a text, or that a Braille file (SVG, PDF, PNG/JPG, STL, 3MF) shows, as Program.cs's Analyze reads them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

static class BrailleAnaliz {
  const string Ascii = " A1B'K2L@CIF/MSP\"E3H9O6R^DJG>NTQ,*5<-U8V.%[$+X!&;:4\\0Z7(_?W]#Y)=";
  static Dictionary<char,int> Letters = "a1 b12 c14 ç16 d145 e15 f124 g1245 ğ126 h125 ı35 i24 j245 k13 l123 m134 n1345 o135 ö246 p1234 q12345 r1235 s234 ş146 t2345 u136 ü1256 v1236 w2456 x1346 y13456 z1356 .256 ,2 ;23 :25 ?26 !235 '3 -36 (2356 )2356 \"236"
    .Split(' ').ToDictionary(s => s[0], s => Bits(s.Substring(1)));
  static Dictionary<string,string> Modes = new Dictionary<string,string> { { "text", "Metin" }, { "math", "Matematik" }, { "code", "Kod" }, { "unicode", "Unicode Braille hücreleri" } };

  static void Main() {
    JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = 16000000 };
    object answer;
    try {
      Dictionary<string,object> req;
      try { req = json.Deserialize<Dictionary<string,object>>(new StreamReader(Console.OpenStandardInput(), Encoding.UTF8).ReadToEnd()); }
      catch (Exception) { throw new Exception("İstek JSON nesnesi olarak okunamadı."); }
      if (req.ContainsKey("file")) answer = FileCells(req);
      else if (req.ContainsKey("text")) answer = TextCells(req);
      else throw new Exception("İstekte \"text\" veya \"file\" alanı yok.");
    } catch (Exception ex) {
      answer = new Dictionary<string,object> { { "error", ex.GetType()==typeof(Exception) ? ex.Message : "İstek veya dosya okunamadı: "+ex.Message } };
    }
    byte[] data = Encoding.UTF8.GetBytes(json.Serialize(answer));
    using (Stream output = Console.OpenStandardOutput()) output.Write(data, 0, data.Length);
  }

  static int Bits(string dots) { int bits = 0; foreach (char d in dots) bits |= 1 << (d-'1'); return bits; }
  static string Dots(int bits) { string s = ""; for (int i = 0; i < 8; i++) if ((bits >> i & 1) == 1) s += (char)('1'+i); return s == "" ? "boş" : s; }
  static string Unicode(IEnumerable<int> cells) { return string.Concat(cells.Select(b => (char)(0x2800+b))); }
  static string Str(Dictionary<string,object> req, string key) { return req.ContainsKey(key) && req[key] != null ? Convert.ToString(req[key], CultureInfo.InvariantCulture) : ""; }

  // The cells of one character in a mode, or null; number tells whether a run of digits is open before and after it.
  static List<int> Cells(string ch, string mode, ref bool number) {
    char c = ch[0];
    bool digit = c >= '0' && c <= '9', open = number;
    number = digit && (mode == "text" || mode == "math");
    List<int> cells = new List<int>();
    if (ch == " ") cells.Add(0);
    else if (mode == "unicode") { if (c >= 0x2800 && c <= 0x28FF) cells.Add(c-0x2800); }
    else if (mode == "code" && c < 128) { int i = Ascii.IndexOf(c >= 0x60 ? (char)(c-0x20) : c); if (i >= 0) cells.Add(i); }
    else if (digit) { if (!open) cells.Add(Bits("3456")); cells.Add(mode == "math" ? Ascii.IndexOf(c) : Letters["jabcdefghi"[c-'0']]); }
    else if (mode == "math" && "+-*/=<>×÷−".IndexOf(c) >= 0) cells.Add(Ascii.IndexOf("+-*/=<>*/-"["+-*/=<>×÷−".IndexOf(c)]));
    else {
      char lower = c == 'I' ? 'ı' : c == 'İ' ? 'i' : char.ToLowerInvariant(c);
      if (Letters.ContainsKey(lower)) { if (lower != c && mode != "code") cells.Add(Bits("46")); cells.Add(Letters[lower]); }
    }
    return cells.Count > 0 ? cells : null;
  }

  static List<string> CodePoints(string text) {
    List<string> chars = new List<string>();
    for (int i = 0; i < text.Length; i++) chars.Add(char.IsSurrogatePair(text, i) ? text.Substring(i++, 2) : text.Substring(i, 1));
    return chars;
  }

  static Dictionary<string,object> Group(string source, List<int> cells, bool context) {
    return new Dictionary<string,object> { { "source", source }, { "dots", string.Join("|", cells.Select(Dots)) }, { "ascii", string.Concat(cells.Select(b => Ascii[b & 63])) },
      { "speech", (source == " " ? "boşluk" : source)+": "+string.Join(", ", cells.Select(b => Dots(b) == "boş" ? "boş" : string.Join(" ", Dots(b).ToCharArray()))) }, { "context", context } };
  }

  static object TextCells(Dictionary<string,object> req) {
    string text = Str(req, "text"), font = Str(req, "font"), mode = Str(req, "mode");
    List<string> report = new List<string>();
    if (mode == "auto") {
      mode = font == "Turkce Braille Matematik" ? "math" : font == "Turkce Braille Kod" ? "code" : "text";
      if (font != "Turkce Braille Metin" && mode == "text") report.Add("Not: \""+font+"\" üç Turkce Braille fontundan biri değil; metin kuralları kullanıldı.");
    } else if (!Modes.ContainsKey(mode)) throw new Exception("Bilinmeyen yorumlama biçimi: \""+mode+"\".");
    List<string> chars = CodePoints(text);
    int start = req.ContainsKey("start") ? Convert.ToInt32(req["start"]) : 0, end = req.ContainsKey("end") ? Convert.ToInt32(req["end"]) : chars.Count;
    if (start < 0 || start > end || end > chars.Count) throw new Exception("Seçim sınırları metnin dışında.");
    report.Insert(0, "Biçim: "+Modes[mode]+"; font: "+font);
    report.Add("Seçim: \""+string.Concat(chars.Skip(start).Take(end-start))+"\" (karakter "+start+"–"+end+")");
    List<object> groups = new List<object>(); List<int> all = new List<int>(); List<string> lines = new List<string>(), missing = new List<string>();
    bool number = false;
    for (int i = 0; i < end; i++) {
      bool open = number;
      List<int> cells = Cells(chars[i], mode, ref number);
      if (i < start) continue;
      if (i == start && open && number) groups.Add(Group("sayı işareti", new List<int> { Bits("3456") }, true));
      if (char.IsControl(chars[i][0])) continue;
      if (cells == null) { missing.Add(chars[i]); continue; }
      Dictionary<string,object> group = Group(chars[i], cells, false);
      groups.Add(group); all.AddRange(cells);
      lines.Add((chars[i] == " " ? "boşluk" : chars[i])+": "+group["dots"]+" ("+group["ascii"]+")");
    }
    if (start == end) report.Add("Metin boş.");
    else report.Add("Braille: "+Unicode(all));
    report.AddRange(lines);
    if (missing.Count > 0) report.Add("Braille hücresi olmayan karakterler: "+string.Join(" ", missing));
    return new Dictionary<string,object> { { "report", string.Join("\r\n", report) }, { "groups", groups } };
  }

  // File requests: the dot centres of the file, placed on the grid of standard Braille proportions.
  static object FileCells(Dictionary<string,object> req) {
    string file = Str(req, "file"), kind = Path.GetExtension(file).ToLowerInvariant();
    List<PointF> dots;
    if (kind == ".svg") dots = Regex.Matches(File.ReadAllText(file), @"<(circle|ellipse)\b[^>]*>").Cast<Match>().Select(m => new PointF(Attribute(m.Value, "cx"), Attribute(m.Value, "cy"))).ToList();
    else if (kind == ".png" || kind == ".jpg" || kind == ".jpeg") dots = Blobs(file);
    else if (kind == ".pdf") dots = Pdf(file, Str(req, "page"));
    else if (kind == ".stl" || kind == ".3mf") dots = Model(file, kind, Str(req, "height"), Str(req, "diameter"));
    else throw new Exception("Bu dosya türü okunamıyor: "+kind);
    if (dots.Count == 0) throw new Exception("Dosyada Braille noktası bulunamadı.");
    double pitch = dots.Count > 1 ? double.MaxValue : 1;
    for (int i = 0; i < dots.Count; i++) for (int j = i+1; j < dots.Count; j++) pitch = Math.Min(pitch, Distance(dots[i], dots[j]));
    float left = dots.Min(p => p.X), top = dots.Min(p => p.Y);
    SortedDictionary<int,SortedDictionary<int,int>> grid = new SortedDictionary<int,SortedDictionary<int,int>>();
    foreach (PointF p in dots) {
      double u = (p.X-left)/pitch, v = (p.Y-top)/pitch;
      int cell = (int)Math.Round((u-0.5)/2.4), line = (int)Math.Round((v-1)/4);
      int column = Math.Max(0, Math.Min(1, (int)Math.Round(u-2.4*cell))), row = Math.Max(0, Math.Min(2, (int)Math.Round(v-4*line)));
      if (!grid.ContainsKey(line)) grid[line] = new SortedDictionary<int,int>();
      grid[line][cell] = (grid[line].ContainsKey(cell) ? grid[line][cell] : 0) | 1 << (row+3*column);
    }
    List<List<int>> read = grid.Values.Select(l => Enumerable.Range(l.Keys.First(), l.Keys.Last()-l.Keys.First()+1).Select(c => l.ContainsKey(c) ? l[c] : 0).ToList()).ToList();
    List<object> groups = new List<object>();
    List<string> report = new List<string>();
    for (int i = 0; i < read.Count; i++) {
      groups.Add(Group("Satır "+(i+1), read[i], false));
      report.Add("Satır "+(i+1)+": "+Unicode(read[i]));
    }
    string summary = read.Count+" satır, "+read.Sum(l => l.Count)+" hücre okundu.";
    report.Add("Nokta sayısı: "+dots.Count+"; nokta aralığı: "+pitch.ToString("0.###", CultureInfo.InvariantCulture));
    string expected = Str(req, "expected");
    if (expected.Length > 0) {
      string profile = Str(req, "profile");
      if (!Modes.ContainsKey(profile)) throw new Exception("Bilinmeyen yorumlama biçimi: \""+profile+"\".");
      List<List<int>> want = new List<List<int>>();
      foreach (string line in expected.Split('\n')) {
        bool number = false;
        List<int> cells = CodePoints(line).Where(ch => !char.IsControl(ch[0])).SelectMany(ch => Cells(ch, profile, ref number) ?? new List<int>()).ToList();
        if (cells.Count > 0) want.Add(cells);
      }
      string difference = null;
      for (int l = 0; difference == null && l < Math.Max(read.Count, want.Count); l++)
        for (int c = 0; difference == null && c < Math.Max(l < read.Count ? read[l].Count : 0, l < want.Count ? want[l].Count : 0); c++)
          if (Cell(read, l, c) != Cell(want, l, c)) difference = "satır "+(l+1)+", hücre "+(c+1)+": beklenen "+Cell(want, l, c)+", okunan "+Cell(read, l, c);
      string comparison = difference == null ? "Beklenen metinle ("+Modes[profile]+") aynı." : "Beklenen metinden farklı: "+difference+".";
      summary += " "+comparison;
      report.Add(comparison);
    }
    return new Dictionary<string,object> { { "report", string.Join("\r\n", report) }, { "summary", summary }, { "groups", groups } };
  }

  static string Cell(List<List<int>> lines, int line, int cell) {
    return line < lines.Count && cell < lines[line].Count ? Unicode(new[] { lines[line][cell] })+" ("+Dots(lines[line][cell])+")" : "yok";
  }
  static double Distance(PointF a, PointF b) { return Math.Sqrt((a.X-b.X)*(a.X-b.X)+(a.Y-b.Y)*(a.Y-b.Y)); }
  static float Attribute(string element, string name) {
    Match m = Regex.Match(element, @"\s"+name+@"\s*=\s*[""']\s*([-+]?[\d.]+(?:[eE][-+]?\d+)?)");
    return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
  }
  static float Number(string text, string error) {
    float value;
    if (!float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new Exception(error);
    return value;
  }

  // Dark pixels (brightness under one half) in 8-connected blobs; each blob of more than a few pixels is a dot.
  static List<PointF> Blobs(string file) {
    List<PointF> dots = new List<PointF>();
    using (Bitmap image = new Bitmap(file)) {
      int w = image.Width, h = image.Height;
      bool[] dark = new bool[w*h];
      for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) { Color c = image.GetPixel(x, y); dark[y*w+x] = c.A > 127 && c.GetBrightness() < 0.5f; }
      Stack<int> stack = new Stack<int>();
      for (int i = 0; i < w*h; i++) {
        if (!dark[i]) continue;
        dark[i] = false; stack.Push(i);
        double sx = 0, sy = 0; int n = 0;
        while (stack.Count > 0) {
          int p = stack.Pop(), px = p%w, py = p/w;
          sx += px; sy += py; n++;
          for (int qy = Math.Max(0, py-1); qy <= Math.Min(h-1, py+1); qy++)
            for (int qx = Math.Max(0, px-1); qx <= Math.Min(w-1, px+1); qx++)
              if (dark[qy*w+qx]) { dark[qy*w+qx] = false; stack.Push(qy*w+qx); }
        }
        if (n > 4) dots.Add(new PointF((float)(sx/n), (float)(sy/n)));
      }
    }
    return dots;
  }

  static List<PointF> Pdf(string file, string page) {
    int number;
    if (!int.TryParse(page, out number) || number < 1) throw new Exception("PDF sayfa numarası 1 veya daha büyük bir tam sayı olmalı.");
    string png = Path.GetTempFileName();
    try {
      Process pdftoppm = Process.Start(new ProcessStartInfo("pdftoppm", "-r 150 -f "+number+" -l "+number+" -singlefile -png \""+file+"\" \""+png+"\"") { UseShellExecute = false, RedirectStandardError = true });
      pdftoppm.StandardError.ReadToEnd(); pdftoppm.WaitForExit();
      if (pdftoppm.ExitCode != 0) throw new Exception("PDF'nin "+number+". sayfası okunamadı: belgede bu sayfa yok veya dosya bozuk.");
      return Blobs(png+".png");
    } finally { File.Delete(png); File.Delete(png+".png"); }
  }

  // 3D models: the vertices at or above the lowest z plus the cut height, linked within a little over the dot's radius
  // (centre to rim; neighbouring dots of standard pitch stay apart); a group wider than twice the diameter is the plate.
  static List<PointF> Model(string file, string kind, string heightText, string diameterText) {
    float height = Number(heightText, "3D dosyası için kesit yüksekliği bir sayı olmalı.");
    float diameter = Number(diameterText, "Nokta çapı pozitif bir sayı olmalı.");
    if (diameter <= 0) throw new Exception("Nokta çapı pozitif bir sayı olmalı.");
    List<float[]> vertices = new List<float[]>();
    if (kind == ".3mf")
      using (ZipArchive zip = new ZipArchive(File.OpenRead(file)))
        foreach (Match m in Regex.Matches(new StreamReader(zip.GetEntry("3D/3dmodel.model").Open()).ReadToEnd(), @"<vertex\b[^>]*>"))
          vertices.Add(new[] { Attribute(m.Value, "x"), Attribute(m.Value, "y"), Attribute(m.Value, "z") });
    else {
      byte[] data = File.ReadAllBytes(file);
      if (data.Length >= 84 && data.Length == 84+50L*BitConverter.ToUInt32(data, 80))
        for (int o = 84+12; o < data.Length; o += 50) for (int k = 0; k < 36; k += 12) vertices.Add(new[] { BitConverter.ToSingle(data, o+k), BitConverter.ToSingle(data, o+k+4), BitConverter.ToSingle(data, o+k+8) });
      else foreach (Match m in Regex.Matches(Encoding.ASCII.GetString(data), @"vertex\s+(\S+)\s+(\S+)\s+(\S+)"))
        vertices.Add(new[] { 1, 2, 3 }.Select(g => float.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture)).ToArray());
    }
    if (vertices.Count == 0) return new List<PointF>();
    float floor = vertices.Min(v => v[2]);
    List<PointF> cut = vertices.Where(v => v[2] >= floor+height).Select(v => new PointF(v[0], -v[1])).Distinct().ToList();
    List<PointF> dots = new List<PointF>();
    while (cut.Count > 0) {
      List<PointF> group = new List<PointF> { cut[0] };
      cut.RemoveAt(0);
      for (int i = 0; i < group.Count; i++) {
        PointF p = group[i];
        cut.RemoveAll(q => { bool linked = Distance(p, q) < 0.55*diameter; if (linked) group.Add(q); return linked; });
      }
      if (Math.Max(group.Max(p => p.X)-group.Min(p => p.X), group.Max(p => p.Y)-group.Min(p => p.Y)) <= 2*diameter)
        dots.Add(new PointF(group.Average(p => p.X), group.Average(p => p.Y)));
    }
    return dots;
  }
}
