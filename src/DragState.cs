/// <summary>
/// Two drag states: no drag in progress, or dragging.
/// </summary>
public enum DragState
{
    None,
    Drag
}
