// Stand-in for the platform bridge's purchase flag (MyPurchaseManager): only the flag the shop sets and reads; it pays nothing.
public static class MyPurchaseManager
{
    /// <summary>Set by the shop when a purchase starts, cleared when its completion has been handled.</summary>
    public static bool isPurchase;
}
