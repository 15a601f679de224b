using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What a real-money purchase gave, as sent with the purchase to analytics: shop items by name and
/// currencies (SC coins, HC gems), each with its quantity. Adding a name twice adds up.
/// </summary>
public class IapRewards
{
    public readonly Dictionary<string, int> ShopItems = new Dictionary<string, int>();
    public readonly Dictionary<string, int> Currencies = new Dictionary<string, int>();

    public void AddShopItem(string name, int quantity)
    {
        add(ShopItems, name, quantity);
    }

    public void AddCurrency(string currency, int amount)
    {
        add(Currencies, currency, amount);
    }

    static void add(Dictionary<string, int> into, string key, int amount)
    {
        int current;
        into.TryGetValue(key, out current);
        into[key] = current + amount;
    }

    public override string ToString()
    {
        return string.Join(",", ShopItems.Select(x => x.Key + ":" + x.Value).Concat(Currencies.Select(x => x.Key + ":" + x.Value)));
    }
}
