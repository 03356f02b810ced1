// Stand-in for Windows UI Automation's UIAutomationClient, which Mono lacks: the element of a window offers a text
// pattern while the X display holds selected text (PRIMARY, read with xclip); its selection is one range over that text.
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Windows.Automation.Text;

namespace System.Windows.Automation {
  public abstract class Condition {}
  public class PropertyCondition : Condition { public PropertyCondition(AutomationProperty property, object value) {} }
  public class AutomationElementCollection {
    internal ArrayList items = new ArrayList();
    public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
  }
  public sealed class AutomationElement {
    public static readonly AutomationProperty IsTextPatternAvailableProperty = new AutomationProperty();
    public struct AutomationElementInformation { public bool IsPassword { get { return false; } } }
    public AutomationElementInformation Current { get { return new AutomationElementInformation(); } }
    string selected;
    /// <summary>
    /// Ignores the handle and gives a fresh element; UI Automation gives the element of that
    /// window.
    /// </summary>
    public static AutomationElement FromHandle(IntPtr hwnd) { return new AutomationElement(); }
    /// <summary>
    /// Ignores scope and condition: the result holds this element only while PRIMARY has text,
    /// where UI Automation would search the element tree.
    /// </summary>
    public AutomationElementCollection FindAll(TreeScope scope, Condition condition) {
      ProcessStartInfo info = new ProcessStartInfo("xclip", "-o -selection primary") { UseShellExecute=false, RedirectStandardOutput=true, RedirectStandardError=true, StandardOutputEncoding=Encoding.UTF8 };
      AutomationElementCollection found = new AutomationElementCollection();
      using (Process xclip = Process.Start(info)) {
        selected = xclip.StandardOutput.ReadToEnd();
        xclip.WaitForExit();
      }
      if (selected.Length>0) found.items.Add(this);
      return found;
    }
    public object GetCurrentPattern(AutomationPattern pattern) { return new TextPattern { text = selected }; }
  }
  public class TextPattern {
    public static readonly AutomationPattern Pattern = new AutomationPattern();
    public static readonly AutomationTextAttribute FontNameAttribute = new AutomationTextAttribute();
    internal string text;
    public TextPatternRange[] GetSelection() { return new[] { new TextPatternRange { text = text, end = text.Length } }; }
  }
}
namespace System.Windows.Automation.Text {
  public class TextPatternRange {
    internal string text; internal int start, end;
    int this[TextPatternRangeEndpoint endpoint] {
      get { return endpoint==TextPatternRangeEndpoint.Start ? start : end; }
      set { if (endpoint==TextPatternRangeEndpoint.Start) { start=value; end=Math.Max(start, end); } else { end=value; start=Math.Min(start, end); } }
    }
    public TextPatternRange Clone() { return (TextPatternRange)MemberwiseClone(); }
    public string GetText(int maxLength) { string s=text.Substring(start, end-start); return maxLength>=0 && s.Length>maxLength ? s.Substring(0, maxLength) : s; }
    public void ExpandToEnclosingUnit(TextUnit unit) {
      start = start==0 ? 0 : text.LastIndexOf('\n', start-1)+1;
      int next = end==0 ? text.IndexOf('\n') : text.IndexOf('\n', end-1);
      end = next<0 ? text.Length : next+1;
    }
    public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, TextPatternRange target, TextPatternRangeEndpoint targetEndpoint) { this[endpoint]=target[targetEndpoint]; }
    public int CompareEndpoints(TextPatternRangeEndpoint endpoint, TextPatternRange target, TextPatternRangeEndpoint targetEndpoint) { return this[endpoint]-target[targetEndpoint]; }
    /// <summary>
    /// Always null; UI Automation gives the attribute's value or a mixed or not-supported marker.
    /// </summary>
    public object GetAttributeValue(AutomationTextAttribute attribute) { return null; }
    public void Select() {}
  }
}
