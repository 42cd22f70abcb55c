// Stand-in for the game's server: the token packs on sale and a billing (Allopass) service that never takes a payment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /iap/packages (NetworkManager.GetIAPPackages) and the billing API under /rest/ (WWWRequest
    /// ProcessRequestAllopass / ProcessRequestAllopassGET). The billing stand-in lists markets and prices
    /// and creates buy buttons; it serves no buy page, so no payment is ever made.
    /// </summary>
    public static class StoreRoutes
    {
        private static readonly JsonObject Packages = (JsonObject)JsonNode.Parse(ServerState.ReadDataFile("iap_packages.json"));
        private static readonly JsonObject Pricing = (JsonObject)JsonNode.Parse(ServerState.ReadDataFile("allopass_pricing.json"));

        public static void Register(Router router)
        {
            router.Add("GET", "/iap/packages", AuthMode.Required, GetPackages);
            router.AddPrefix("*", "/rest/", AuthMode.None, Billing);
        }

        /// <summary>
        /// GET /iap/packages?store=google_play -> [{"ItemStoreID","ID","Currency":{"0":tokens},
        /// "AppSpecificData":{"Base","Bonus"[,"OnSale"]}}].
        /// </summary>
        private static ApiResult GetPackages(ApiRequest r)
        {
            string store = r.Param("store");
            JsonArray stores = (JsonArray)Packages["stores"];
            if (string.IsNullOrEmpty(store) || !stores.Any(s => (string)s == store))
            {
                return ApiResult.Error(400, "Unknown store: " + (store ?? "(none)") + ".");
            }
            JsonArray list = new JsonArray();
            int index = 0;
            foreach (JsonNode node in (JsonArray)Packages["packages"])
            {
                index++;
                int baseTokens = (int)node["Base"];
                int bonus = (int)node["Bonus"];
                JsonObject appData = new JsonObject
                {
                    ["Base"] = baseTokens,
                    ["Bonus"] = bonus
                };
                if (node["OnSale"] != null)
                {
                    appData["OnSale"] = (int)node["OnSale"];
                }
                list.Add(new JsonObject
                {
                    ["ID"] = index.ToString(CultureInfo.InvariantCulture),
                    ["ItemStoreID"] = (string)node["ItemStoreID"],
                    ["Store"] = store,
                    ["Currency"] = new JsonObject { ["0"] = baseTokens + baseTokens * bonus / 100 },
                    ["AppSpecificData"] = appData
                });
            }
            return ApiResult.Ok(list);
        }

        /* ---------------------------------------------------------------- billing (Allopass) */

        private static ApiResult Billing(ApiRequest r)
        {
            string api = r.Path.Substring("/rest/".Length).Trim('/').ToLowerInvariant();
            if (string.IsNullOrEmpty(r.Param("api_key")) || string.IsNullOrEmpty(r.Param("api_sig")))
            {
                return BillingError(400, "1", "api_key and api_sig are required.");
            }
            bool discrete = api.Contains("discrete");
            if (api.EndsWith("pricing") && r.Verb == "GET")
            {
                return ListPricing(r, discrete);
            }
            if (api.EndsWith("button") && r.Verb == "POST")
            {
                return CreateButton(r, discrete);
            }
            return BillingError(404, "4", "Unknown billing service " + r.Verb + " /rest/" + api + ".");
        }

        /// <summary>
        /// {"response":{"@attributes":{"code","message"}, ...}} as the client reads it.
        /// </summary>
        private static ApiResult Envelope(string code, string message, JsonObject fields)
        {
            JsonObject response = new JsonObject
            {
                ["@attributes"] = new JsonObject { ["code"] = code, ["message"] = message }
            };
            foreach (KeyValuePair<string, JsonNode> field in fields.ToList())
            {
                fields.Remove(field.Key);
                response[field.Key] = field.Value;
            }
            return ApiResult.Json(new JsonObject { ["response"] = response });
        }

        /// <summary>
        /// A billing failure is an HTTP error, so the client's error callback runs.
        /// </summary>
        private static ApiResult BillingError(int status, string code, string message)
        {
            ApiResult result = Envelope(code, message, new JsonObject());
            result.HttpStatus = status;
            result.Code = status;
            return result;
        }

        /// <summary>
        /// GET /rest/onetime[/discrete]/pricing[?country_code=XX] -> markets with their price points.
        /// </summary>
        private static ApiResult ListPricing(ApiRequest r, bool discrete)
        {
            string country = r.Param("country_code");
            JsonArray markets = new JsonArray();
            foreach (JsonNode marketNode in (JsonArray)Pricing["markets"])
            {
                string code = (string)marketNode["country_code"];
                if (!string.IsNullOrEmpty(country) && !string.Equals(country, code, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                JsonArray pricepoints = new JsonArray();
                foreach (JsonNode point in (JsonArray)marketNode["pricepoints"])
                {
                    if (discrete && !(bool)point["discrete"])
                    {
                        continue;
                    }
                    pricepoints.Add(new JsonObject
                    {
                        ["@attributes"] = new JsonObject
                        {
                            ["id"] = (string)point["id"],
                            ["type"] = (string)point["type"],
                            ["country_code"] = code
                        },
                        ["price"] = new JsonObject
                        {
                            ["@attributes"] = new JsonObject { ["amount"] = (string)point["amount"], ["currency"] = (string)marketNode["currency"] }
                        }
                    });
                }
                if (pricepoints.Count == 0)
                {
                    continue;
                }
                markets.Add(new JsonObject
                {
                    ["@attributes"] = new JsonObject { ["country_code"] = code, ["country"] = (string)marketNode["country"] },
                    ["pricepoint"] = pricepoints
                });
            }
            if (markets.Count == 0)
            {
                return Envelope("0", "OK", new JsonObject { ["markets"] = string.Empty });
            }
            // Always lists: the client's branch for a single market object expects a single price point.
            return Envelope("0", "OK", new JsonObject { ["markets"] = new JsonObject { ["market"] = markets } });
        }

        /// <summary>
        /// POST /rest/onetime[/discrete]/button (form: pricepoint_id, or type + country_code; product_name)
        /// -> price and buy_url of a new button, kept unpaid in State.BillingButtons.
        /// </summary>
        private static ApiResult CreateButton(ApiRequest r, bool discrete)
        {
            string pricepointId = r.Param("pricepoint_id");
            string type = r.Param("type");
            string country = r.Param("country_code") ?? "FR";
            foreach (JsonNode marketNode in (JsonArray)Pricing["markets"])
            {
                foreach (JsonNode point in (JsonArray)marketNode["pricepoints"])
                {
                    bool matches = !string.IsNullOrEmpty(pricepointId)
                        ? (string)point["id"] == pricepointId
                        : string.Equals((string)marketNode["country_code"], country, StringComparison.OrdinalIgnoreCase) && (string)point["type"] == type;
                    if (!matches || (discrete && !(bool)point["discrete"]))
                    {
                        continue;
                    }
                    BillingButton button = new BillingButton
                    {
                        Id = r.State.NextBillingId(),
                        PricepointId = (string)point["id"],
                        Type = (string)point["type"],
                        Amount = (string)point["amount"],
                        Currency = (string)marketNode["currency"],
                        CountryCode = (string)marketNode["country_code"],
                        ProductName = r.Param("product_name") ?? string.Empty,
                        Created = r.Now
                    };
                    r.State.BillingButtons[button.Id] = button;
                    return Envelope("0", "OK", new JsonObject
                    {
                        ["button_id"] = button.Id,
                        ["pricepoint_id"] = button.PricepointId,
                        ["price"] = new JsonObject
                        {
                            ["@attributes"] = new JsonObject { ["amount"] = button.Amount, ["currency"] = button.Currency }
                        },
                        ["buy_url"] = "https://" + r.State.Options.BillingHost + "/rest/buy/" + button.Id
                    });
                }
            }
            return BillingError(400, "3", "No price point matches (pricepoint_id, or type and country_code).");
        }
    }
}
