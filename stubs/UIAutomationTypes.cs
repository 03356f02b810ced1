// Stand-in for Windows UI Automation's UIAutomationTypes, which Mono lacks: the types that Program.cs names.
namespace System.Windows.Automation {
  public enum TreeScope { Element = 1, Children = 2, Descendants = 4, Subtree = 7 }
  /// <summary>
  /// Empty here, without the Id and ProgrammaticName of UI Automation.
  /// </summary>
  public class AutomationIdentifier {}
  public class AutomationProperty : AutomationIdentifier {}
  public class AutomationPattern : AutomationIdentifier {}
  public class AutomationTextAttribute : AutomationIdentifier {}
}
namespace System.Windows.Automation.Text {
  public enum TextUnit { Character, Format, Word, Line, Paragraph, Page, Document }
  public enum TextPatternRangeEndpoint { Start, End }
}
