using UnityEngine;

public class Sc_ScrollView : MonoBehaviour
{
    public bool IsSpring() { return false; }
    public void DragScroller() { }
    public void ScrollVelocity() { }
    public void Reposition() { }
    public void SetSlotGroupPos(Vector3 pos) { }
}
