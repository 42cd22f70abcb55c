// Stand-in for the Prime31 Google billing plug-in: what the store tells about a product (its id,
// title and price text as the store shows it).

public class GoogleSkuInfo
{
    public string productId { get; private set; }

    public string title { get; private set; }

    /// <summary>
    /// Price text ready for display, e.g. "1.99 EUR".
    /// </summary>
    public string price { get; private set; }

    public GoogleSkuInfo(string productId, string title, string price)
    {
        this.productId = productId;
        this.title = title;
        this.price = price;
    }

    public override string ToString()
    {
        return string.Format("[GoogleSkuInfo] productId: {0}, title: {1}, price: {2}", productId, title, price);
    }
}
