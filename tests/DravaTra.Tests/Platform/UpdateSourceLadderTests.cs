/*
 * Tests the ladder that chooses where updates are downloaded from. A signed-in brand's CDN is
 * tried first, then a remembered domain, and last the current default domain, which is the only
 * rung that asks for the country. Two small parsers are also checked: one names the release folder
 * for a platform and architecture, the other reads a country from a geo lookup answer.
 */
using Garvora.Auth;
using Garvora.Core.Config;
using Garvora.Core.Support;
using Garvora.Platform.Update;

namespace DravaTra.Tests.Platform;

public sealed class UpdateSourceLadderTests
{
    private sealed class Log : ICoreLog
    {
        public void Write(CoreLogLevel level, string category, string message, Exception? error = null) { }
    }

    /// <summary>
    /// Builds a brand whose API, socket and admin endpoints all hang off one domain; the CDN base
    /// is empty unless given.
    /// </summary>
    private static BrandInfo Brand(string domain, string cdn = "") => new()
    {
        Circuit = BrandCircuit.Vendor, ApiBase = "https://api." + domain, WsUrl = "wss://ws." + domain,
        AdminWebBase = "https://admin." + domain, Domain = domain, CdnBase = cdn,
    };

    [Fact]
    public async Task The_first_rung_that_knows_a_brand_wins_and_only_the_last_asks_the_country()
    {
        string? remembered = null, saved = null;
        var countryAsked = 0;
        BrandInfo? signedIn = Brand("brand-a.test", "https://files.brand-a.test/");
        // The country lookup counts its calls and always answers "GE". The save callback writes
        // both saved and remembered, so a domain learned from a signed-in brand becomes the
        // remembered rung for the next resolve.
        var ladder = new UpdateSourceLadder(() => signedIn, () => remembered, () => "default.test",
            _ => { countryAsked++; return Task.FromResult<string?>("GE"); }, d => saved = remembered = d, new Log());

        // The trailing slash of the brand's CdnBase is dropped in the result, and no country is
        // attached on this rung.
        Assert.Equal(new UpdateSource("https://files.brand-a.test", UpdateRung.Brand, null), await ladder.ResolveAsync(default));
        Assert.Equal("brand-a.test", saved);

        signedIn = null;
        // With nobody signed in, the remembered domain from the first resolve yields
        // cdn.brand-a.test, and the country is still not asked.
        Assert.Equal(new UpdateSource("https://cdn.brand-a.test", UpdateRung.Remembered, null), await ladder.ResolveAsync(default));
        Assert.Equal(0, countryAsked);

        remembered = null;
        Assert.Equal(new UpdateSource("https://cdn.default.test", UpdateRung.Current, "GE"), await ladder.ResolveAsync(default));
        Assert.Equal(1, countryAsked);
    }

    [Fact]
    public void Release_folder_and_geo_answers_are_read_as_the_cdn_names_them()
    {
        Assert.Equal("win-arm64", CdnReleases.Arch(CdnPlatform.Windows, System.Runtime.InteropServices.Architecture.Arm64));
        Assert.Equal("win-x64", CdnReleases.Arch(CdnPlatform.Windows, System.Runtime.InteropServices.Architecture.X64));
        // A line-based answer carries the country in its loc field, and a JSON answer's lowercase
        // "ru" comes back as "RU"; the code "XX" gives null.
        Assert.Equal("GE", UpdateGeo.FromAnswer("fl=1\nloc=GE\ntls=TLSv1.3"));
        Assert.Equal("RU", UpdateGeo.FromAnswer("""{"country":"ru"}"""));
        Assert.Null(UpdateGeo.FromAnswer("loc=XX"));
    }
}
