/// <summary>
/// Mutable data holder pairing a product name with its HC and SC integer values, all set through
/// the constructor.
/// </summary>
public class ProductsListConfig
{
    public ProductsListConfig(string newName, int newValueHC, int newValueSC)
    {
        ProductName = newName;
        ProductValueOfHC = newValueHC;
        ProductValueOfSC = newValueSC;
    }
    //Getter shortened
    public string ProductName { get; set; }
    public int ProductValueOfHC { get; set; }
    public int ProductValueOfSC { get; set; }
}
