/// <summary>
/// Hack 面具瞄准时可高亮的物体
/// </summary>
public interface IHighlightable
{
    void SetHighlighted(bool on);
}
