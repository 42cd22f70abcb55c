// Stand-in for the game's server: the token packs on sale and a billing (Allopass) service that never takes a payment.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /iap/packages (NetworkManager.GetIAPPackages) and the billing API (WWWRequest.ProcessRequestAllopass
    /// and ProcessRequestAllopassGET): it lists the price points and makes buy buttons, but serves no buy
    /// page, so no payment is ever made.
    /// </summary>
    public static class StoreRoutes
    {
        /// <summary>
        /// The client sorts the packs by ItemStoreID: the store and the out-of-coins popup offer 1..6, the wheel of
        /// fortune buys 7 (an extra spin). Currency "0" = Base + Base * Bonus / 100 tokens.
        /// </summary>
        private static readonly JsonNode Packages = JsonNode.Parse(ServerState.ReadDataFile("iap_packages.json"));
        private static readonly JsonNode Pricing = JsonNode.Parse(ServerState.ReadDataFile("allopass_pricing.json"));

        public static void Register(Router router)
        {
            router.Add("GET", "/iap/packages", true, r => ApiResult.Ok(Packages.DeepClone()));
            router.Add("GET", "/rest/onetime/pricing", false, r => ApiResult.Json(new JsonObject { ["response"] = Pricing.DeepClone() }));
            router.Add("POST", "/rest/onetime/button", false, CreateButton);
        }

        /// <summary>
        /// Form {pricepoint_id, product_name, ...} -> the price and buy_url of a new button, kept unpaid in BillingButtons.
        /// </summary>
        private static ApiResult CreateButton(ApiRequest r)
        {
            JsonNode point = Pricing["markets"]["market"].AsArray().SelectMany(market => market["pricepoint"].AsArray())
                .First(p => p["@attributes"]["id"].ToString() == r.Param("pricepoint_id"));
            BillingButton button = new BillingButton { Id = (r.State.BillingButtons.Count + 1).ToString(), PricepointId = r.Param("pricepoint_id") };
            r.State.BillingButtons[button.Id] = button;
            return ApiResult.Json(new JsonObject
            {
                ["response"] = new JsonObject
                {
                    ["price"] = point["price"].DeepClone(),
                    ["buy_url"] = "https://api.allopass.com/rest/buy/" + button.Id
                }
            });
        }
    }
}
