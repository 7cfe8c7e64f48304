namespace PelneVel;

/// <summary>The reading pane's Text / HTML tabs.</summary>
internal sealed class DarkTabControl : TabControl
{
}
