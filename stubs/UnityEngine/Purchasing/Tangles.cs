// Stand-in for the game's generated store-key classes GooglePlayTangle and AppleTangle (used by ShopLocalVerification): they hold no keys here and nothing is decoded; the validator refuses every receipt anyway.
public class GooglePlayTangle
{
    public static byte[] Data() { return new byte[0]; }
}

public class AppleTangle
{
    public static byte[] Data() { return new byte[0]; }
}
