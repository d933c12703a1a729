/*
 * Create finds the app's data folder, reads the brand record once and hands AuthServices a brand
 * function that returns that same loaded record, so later changes to brand.json are not seen until
 * restart. A file that is missing, unreadable or not JSON is logged and replaced by an empty
 * record, so Create still returns services.
 */
using System.Text.Json;
using Garvora.Auth.Net;
using Garvora.Core.Config;
using Garvora.Core.Support;
using Garvora.Platform;

namespace Garvora.Auth.Social;

/// <summary>
/// Builds an app's <see cref="AuthServices"/>: secrets sealed under its data folder and the brand
/// record shipped next to the executable (<c>brand.json</c>: apiBase, wsUrl, adminWebBase, circuit,
/// domain, cdnBase, imagesBase, dataBucket, ordersBucket).
/// </summary>
public static class GarvoraAuthApp
{
    public static AuthServices Create(string app, SocialAppConfig social, ICoreLog log)
    {
        var root = WindowsAppPaths.For(app).Root;
        var brand = LoadBrand(Path.Combine(AppContext.BaseDirectory, "brand.json"), log);
        return new AuthServices(new AuthHttp(), new DpapiSecretStore(Path.Combine(root, "auth"), "Garvora." + app), () => brand, social,
            dataDir: root);
    }

    private static BrandInfo LoadBrand(string path, ICoreLog log)
    {
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var r = doc.RootElement;
            // Missing properties and JSON nulls both read as "", so every brand string is
            // non-null.
            string S(string name) => r.TryGetProperty(name, out var v) ? v.GetString() ?? "" : "";
            return new BrandInfo
            {
                ApiBase = S("apiBase"), WsUrl = S("wsUrl"), AdminWebBase = S("adminWebBase"),
                Domain = S("domain"), CdnBase = S("cdnBase"), ImagesBase = S("imagesBase"),
                DataBucket = S("dataBucket"), OrdersBucket = S("ordersBucket"),
                Circuit = Enum.TryParse<BrandCircuit>(S("circuit"), true, out var c) ? c : default,
            };
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            log.Warn("auth", "brand record " + path, ex);
            // With ApiBase empty, URLs built from it start at the path, such as "/auth/sign-in".
            return new BrandInfo { ApiBase = "", WsUrl = "", AdminWebBase = "", Circuit = default };
        }
    }
}
