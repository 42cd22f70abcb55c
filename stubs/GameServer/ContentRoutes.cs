// Stand-in for the game's server: question packs, pictures, ads and the launch ping.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /filestorage/fileinfo/get and the pack files it lists, the tournament pictures, the ad service
    /// (/2/...) with its picture and click stats, and the launch URL.
    /// </summary>
    public static class ContentRoutes
    {
        /// <summary>A blank one-pixel PNG, for the ad picture.</summary>
        private static readonly byte[] BlankPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4AAAA8gDxnPEd5gAAAABJRU5ErkJggg==");

        public static void Register(Router router)
        {
            router.Add("GET", "/filestorage/fileinfo/get", true, FileInfo);
            router.Add("GET", "/files/packs/{name}", false, r => ServeFile(r, "Question/Normal", "text/plain; charset=utf-8"));
            router.Add("GET", "/files/HarryPictures/{name}", false, r => ServeFile(r, "Question/Images", "image/png"));
            router.Add("GET", "/2/{**slot}", false, Ad);
            router.Add("GET", "/files/ads/landscape.png", false, r => ApiResult.File(BlankPicture, "image/png"));
            router.Add("GET", "/ads/stat/{id}/{n}", false, AdStat);
            router.Add("GET", "/application/{platform}", false, r => ApiResult.Empty());
        }

        /// <summary>
        /// [{"Name","URL","MD5"}] of the 14 question packs the client knows (NetworkManager.StringToPackType);
        /// MD5 = lowercase hex of the file's bytes, read now, so a replaced file is listed with its new MD5.
        /// </summary>
        private static ApiResult FileInfo(ApiRequest r)
        {
            JsonArray list = new JsonArray();
            Action<string, string> add = (name, file) => list.Add(new JsonObject
            {
                ["Name"] = name,
                ["URL"] = "http://quiz-backend.example/files/packs/" + file,
                ["MD5"] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(Path.Combine(r.State.ResourcesDir, "Question", "Normal", file)))).ToLowerInvariant()
            });
            foreach (string type in new[] { "Classic", "Empty", "Image", "Intruder" })
            {
                foreach (string difficulty in new[] { "Easy", "Normal", "Hard" })
                {
                    add(type + difficulty + "Pack", (type == "Image" ? "Picture" : type) + "_" + difficulty + ".qes");
                }
            }
            add("ClassicScudPack", "Classic_Scud.qes");
            add("ClassicTournamentBonusPack", "Tournament_Scud.qes");
            return ApiResult.Ok(list);
        }

        private static ApiResult ServeFile(ApiRequest r, string folder, string contentType)
        {
            string path = Path.Combine(r.State.ResourcesDir, folder, Path.GetFileName(r.Param("name")));
            return File.Exists(path) ? ApiResult.File(File.ReadAllBytes(path), contentType) : ApiResult.File(new byte[0], contentType, 404);
        }

        /// <summary>
        /// /2/&lt;site&gt;/&lt;section&gt;/&lt;slot&gt; -> {"pub":{...}}: an interstitial whose picture this server
        /// serves; its click-stat URLs count against the ad, its click-url is only opened in the device's browser.
        /// </summary>
        private static ApiResult Ad(ApiRequest r)
        {
            AdImpression impression = new AdImpression { Id = r.State.AdImpressions.Count + 1 };
            r.State.AdImpressions[impression.Id] = impression;
            string host = "http://ads.example";
            return ApiResult.Json(new JsonObject
            {
                ["pub"] = new JsonObject
                {
                    ["file-landscape"] = host + "/files/ads/landscape.png",
                    ["click-stat1"] = host + "/ads/stat/" + impression.Id + "/1",
                    ["click-stat2"] = host + "/ads/stat/" + impression.Id + "/2",
                    ["click-url"] = host + "/ads/click/" + impression.Id
                }
            });
        }

        private static ApiResult AdStat(ApiRequest r)
        {
            r.State.AdImpressions[int.Parse(r.Param("id"))].Stats++;
            return ApiResult.Empty();
        }
    }
}
