// Stand-in for the Prime31 Google billing plug-in: a purchase the store reports (the product
// bought, its state and its time).

public class GooglePurchase
{
    /// <summary>
    /// The store's code for a completed purchase.
    /// </summary>
    public const int Purchased = 0;

    public string productId { get; private set; }

    /// <summary>
    /// Purchased (0) for every purchase this stand-in reports.
    /// </summary>
    public int purchaseState { get; private set; }

    /// <summary>
    /// Milliseconds since 1970-01-01 UTC.
    /// </summary>
    public long purchaseTime { get; private set; }

    public GooglePurchase(string productId, int purchaseState, long purchaseTime)
    {
        this.productId = productId;
        this.purchaseState = purchaseState;
        this.purchaseTime = purchaseTime;
    }

    public override string ToString()
    {
        return string.Format("[GooglePurchase] productId: {0}, purchaseState: {1}, purchaseTime: {2}",
            productId, purchaseState, purchaseTime);
    }
}
