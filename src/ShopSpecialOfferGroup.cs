/*
 * Plain data grouping special offers with a transaction suffix and threshold.
 */
using System.Collections.Generic;

public class ShopSpecialOfferGroup
{
    public string TransactionIdSuffix;
    public int ThresholdValue;
    public List<ShopOffer> AvailableSpecialOffers = new List<ShopOffer>();
}
