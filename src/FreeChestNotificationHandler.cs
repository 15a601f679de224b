/// <summary>
/// Reports no active notification, so the inherited Update keeps its badge image hidden.
/// </summary>
public class FreeChestNotificationHandler : NotificationHandler
{
    public int FreeChestDataIndex;

    public override bool IsNotificationActive()
    {
        return false;
    }
}
