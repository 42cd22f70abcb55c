// Stand-in for the game's server: question packs, pictures, ads and the launch ping.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    /// <summary>
    /// /filestorage/fileinfo/get and the files it lists, the ad service (/2/...), the ad pictures,
    /// the launch URL (/application/android) and profile pictures (/&lt;id&gt;/picture).
    /// </summary>
    public static class ContentRoutes
    {
        public const string PicturesPackage = "HarryPictures";

        /// <summary>
        /// The question packs the client knows (NetworkManager.StringToPackType), with their files in
        /// Resources/Question/Normal/. PicturesList is left out: the client would fetch it at every start.
        /// </summary>
        public static readonly KeyValuePair<string, string>[] QuestionPacks =
        {
            new KeyValuePair<string, string>("ClassicEasyPack", "Classic_Easy.qes"),
            new KeyValuePair<string, string>("ClassicNormalPack", "Classic_Normal.qes"),
            new KeyValuePair<string, string>("ClassicHardPack", "Classic_Hard.qes"),
            new KeyValuePair<string, string>("ClassicScudPack", "Classic_Scud.qes"),
            new KeyValuePair<string, string>("ClassicTournamentBonusPack", "Tournament_Scud.qes"),
            new KeyValuePair<string, string>("EmptyEasyPack", "Empty_Easy.qes"),
            new KeyValuePair<string, string>("EmptyNormalPack", "Empty_Normal.qes"),
            new KeyValuePair<string, string>("EmptyHardPack", "Empty_Hard.qes"),
            new KeyValuePair<string, string>("ImageEasyPack", "Picture_Easy.qes"),
            new KeyValuePair<string, string>("ImageNormalPack", "Picture_Normal.qes"),
            new KeyValuePair<string, string>("ImageHardPack", "Picture_Hard.qes"),
            new KeyValuePair<string, string>("IntruderEasyPack", "Intruder_Easy.qes"),
            new KeyValuePair<string, string>("IntruderNormalPack", "Intruder_Normal.qes"),
            new KeyValuePair<string, string>("IntruderHardPack", "Intruder_Hard.qes")
        };

        private static readonly Regex SafeFileName = new Regex("^[A-Za-z0-9_][A-Za-z0-9_.\\-]*$");
        private static readonly Regex AdPictureName = new Regex("^(landscape|portrait)_([0-9]{1,4})x([0-9]{1,4})\\.png$");
        private static readonly Regex ProfilePicturePath = new Regex("^/[^/]+/picture$");

        public static void Register(Router router)
        {
            router.Add("GET", "/filestorage/fileinfo/get", AuthMode.Required, FileInfo);
            router.AddPrefix("GET", "/files/packs/", AuthMode.None, PackFile);
            router.AddPrefix("GET", "/files/" + PicturesPackage + "/", AuthMode.None, PictureFile);
            router.AddPrefix("*", "/2/", AuthMode.None, Ad);
            router.AddPrefix("GET", "/files/ads/", AuthMode.None, AdPicture);
            router.AddPrefix("GET", "/ads/stat/", AuthMode.None, AdStat);
            router.AddPrefix("*", "/application/", AuthMode.None, Launch);
            router.AddPattern("GET", path => ProfilePicturePath.IsMatch(path), AuthMode.None, ProfilePicture);
        }

        public static string Md5Hex(byte[] bytes)
        {
            return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        }

        /// <summary>
        /// GET /filestorage/fileinfo/get -> [{"Name","URL","MD5"}] of the question packs present;
        /// ?package=HarryPictures -> the same for the pictures. MD5 = lowercase hex of the file's bytes,
        /// read now, so a replaced file is listed with its new MD5.
        /// </summary>
        private static ApiResult FileInfo(ApiRequest r)
        {
            string package = r.Param("package");
            JsonArray list = new JsonArray();
            if (string.IsNullOrEmpty(package))
            {
                string folder = r.State.ResourcePath("Question", "Normal");
                foreach (KeyValuePair<string, string> pack in QuestionPacks)
                {
                    string path = Path.Combine(folder, pack.Value);
                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    list.Add(new JsonObject
                    {
                        ["Name"] = pack.Key,
                        ["URL"] = "http://" + r.State.Options.GameHost + "/files/packs/" + pack.Value,
                        ["MD5"] = Md5Hex(File.ReadAllBytes(path))
                    });
                }
                return ApiResult.Ok(list);
            }
            if (package == PicturesPackage)
            {
                string folder = r.State.ResourcePath("Question", "Images");
                if (Directory.Exists(folder))
                {
                    foreach (string path in Directory.GetFiles(folder).OrderBy(p => p, StringComparer.Ordinal))
                    {
                        string name = Path.GetFileName(path);
                        if (!SafeFileName.IsMatch(name) || name.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        list.Add(new JsonObject
                        {
                            ["Name"] = PicturesPackage + "/" + name,
                            ["URL"] = "http://" + r.State.Options.GameHost + "/files/" + PicturesPackage + "/" + name,
                            ["MD5"] = Md5Hex(File.ReadAllBytes(path))
                        });
                    }
                }
                return ApiResult.Ok(list);
            }
            return ApiResult.Error(404, "Unknown package " + package + ".");
        }

        private static ApiResult ServeFile(ApiRequest r, string prefix, string folder, string contentType)
        {
            string name = Uri.UnescapeDataString(r.Path.Substring(prefix.Length));
            if (!SafeFileName.IsMatch(name))
            {
                return ApiResult.Http(404, "Not found: " + r.Path);
            }
            string path = Path.Combine(folder, name);
            if (!File.Exists(path))
            {
                return ApiResult.Http(404, "Not found: " + r.Path);
            }
            return ApiResult.File(File.ReadAllBytes(path), contentType ?? ContentTypeOf(name));
        }

        private static ApiResult PackFile(ApiRequest r)
        {
            return ServeFile(r, "/files/packs/", r.State.ResourcePath("Question", "Normal"), "text/plain; charset=utf-8");
        }

        private static ApiResult PictureFile(ApiRequest r)
        {
            return ServeFile(r, "/files/" + PicturesPackage + "/", r.State.ResourcePath("Question", "Images"), null);
        }

        private static string ContentTypeOf(string name)
        {
            string extension = Path.GetExtension(name).ToLowerInvariant();
            switch (extension)
            {
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".txt":
                case ".qes":
                    return "text/plain; charset=utf-8";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// The ad service: /2/&lt;site&gt;/&lt;section&gt;/&lt;slot&gt; -> {"pub":{...}} with an empty pixel-url and
        /// pictures sized for the site (tablet or phone) served by this server.
        /// </summary>
        private static ApiResult Ad(ApiRequest r)
        {
            string[] parts = r.Path.Substring("/2/".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return ApiResult.Error(404, "An ad request is /2/<site>/<section>/<slot>.");
            }
            string site = parts[0];
            int width = 640;
            int height = 480;
            if (site.Contains("tablet") || site.Contains("ipad"))
            {
                width = 1024;
                height = 768;
            }
            else if (site.Contains("mobile"))
            {
                width = 800;
                height = 480;
            }
            AdImpression impression = new AdImpression
            {
                Id = r.State.NextAdId(),
                Site = site,
                Slot = string.Join("/", parts.Skip(1))
            };
            r.State.AdImpressions[impression.Id] = impression;
            string host = "http://" + r.State.Options.AdsHost;
            string id = impression.Id.ToString(CultureInfo.InvariantCulture);
            JsonObject pub = new JsonObject
            {
                ["format"] = "interstitiel",
                ["file"] = host + "/files/ads/portrait_" + height + "x" + width + ".png",
                ["file-landscape"] = host + "/files/ads/landscape_" + width + "x" + height + ".png",
                ["click-stat1"] = host + "/ads/stat/" + id + "/1",
                ["click-stat2"] = host + "/ads/stat/" + id + "/2",
                ["click-url"] = host + "/ads/click/" + id,
                ["open-type"] = "browser",
                ["duree"] = "5",
                ["pixel-url"] = string.Empty
            };
            return ApiResult.Json(new JsonObject { ["pub"] = pub });
        }

        /// <summary>
        /// /files/ads/landscape_WxH.png or portrait_WxH.png: a blank picture of that size.
        /// </summary>
        private static ApiResult AdPicture(ApiRequest r)
        {
            System.Text.RegularExpressions.Match match = AdPictureName.Match(r.Path.Substring("/files/ads/".Length));
            if (!match.Success)
            {
                return ApiResult.Http(404, "Not found: " + r.Path);
            }
            int width = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            int height = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
            if (width < 1 || height < 1 || width > 2048 || height > 2048)
            {
                return ApiResult.Http(404, "Not found: " + r.Path);
            }
            return ApiResult.File(PngImage.Blank(width, height, 240, 240, 240), "image/png");
        }

        /// <summary>
        /// /ads/stat/&lt;id&gt;/&lt;n&gt;: counted against the ad that was served. (The click-url is only handed to
        /// the device's browser, which the stand-in does not open.)
        /// </summary>
        private static ApiResult AdStat(ApiRequest r)
        {
            string idText = r.Path.Substring("/ads/stat/".Length).Split('/')[0];
            int id;
            AdImpression impression;
            if (!ApiRequest.TryInt(idText, out id) || !r.State.AdImpressions.TryGetValue(id, out impression))
            {
                return ApiResult.Http(404, "Unknown ad.");
            }
            impression.Stats++;
            return ApiResult.Http(200, "OK");
        }

        /// <summary>
        /// /application/&lt;platform&gt; (sent once per launch): counted, answers 200.
        /// </summary>
        private static ApiResult Launch(ApiRequest r)
        {
            string platform = r.Path.Substring("/application/".Length).Trim('/');
            if (platform.Length == 0 || platform.Contains("/"))
            {
                return ApiResult.Http(404, "Not found: " + r.Path);
            }
            int count;
            r.State.Launches.TryGetValue(platform, out count);
            r.State.Launches[platform] = count + 1;
            return ApiResult.Http(200, "OK");
        }

        /// <summary>
        /// /&lt;id&gt;/picture[?width=&amp;height=]: a blank square profile picture (Facebook-style avatar URLs).
        /// </summary>
        private static ApiResult ProfilePicture(ApiRequest r)
        {
            int width;
            int height;
            if (!ApiRequest.TryInt(r.Param("width"), out width) || width < 1 || width > 1024)
            {
                width = 100;
            }
            if (!ApiRequest.TryInt(r.Param("height"), out height) || height < 1 || height > 1024)
            {
                height = width;
            }
            return ApiResult.File(PngImage.Blank(width, height, 200, 200, 200), "image/png");
        }
    }
}
