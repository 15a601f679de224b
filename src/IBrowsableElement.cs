/// <summary>
/// An element of a HorizontalBrowser: whether it can be browsed to, its shown state, and the tag
/// passed on when it becomes active.
/// </summary>
public interface IBrowsableElement
{
    string CustomTag { get; }
    bool IsBrowsable();
    void SetActive(bool active);
}
