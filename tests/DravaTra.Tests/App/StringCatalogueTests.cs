/*
 * Checks the app's string classes against their English catalogues by reflection. One test
 * requires a non-blank English text for every key. The other calls every public static string
 * property, and every string method whose parameters are all object, passing a marked value such
 * as "<name>" for each parameter. Each text must differ from the member's name, contain every
 * passed value and keep no unfilled {word} placeholder.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using DravaTra.App.Strings;

namespace DravaTra.Tests.App;

/// <summary>The app's English catalogues (PosAppStrings.en.json, OrdersStrings.en.json) as the app's own string classes read them.</summary>
public sealed class StringCatalogueTests
{
    [Fact]
    public void Every_key_of_the_app_has_an_english_text()
    {
        var missing = PosAppStrings.AllKeys.Where(k => string.IsNullOrWhiteSpace(PosAppStrings.Table.Find(k, "en"))).ToList();
        Assert.Empty(missing);
    }

    [Theory]
    [InlineData(typeof(PosAppStrings))]
    [InlineData(typeof(OrdersStrings))]
    public void Every_text_member_finds_its_key_and_fills_every_placeholder(Type strings)
    {
        var members = strings.GetMembers(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m is PropertyInfo p && p.PropertyType == typeof(string)
                || m is MethodInfo { IsSpecialName: false } mi && mi.ReturnType == typeof(string)
                && mi.GetParameters().All(a => a.ParameterType == typeof(object)))
            .ToList();
        Assert.NotEmpty(members);
        foreach (var member in members)
        {
            var args = member is MethodInfo m ? m.GetParameters().Select(p => (object)$"<{p.Name}>").ToArray() : [];
            var text = member is MethodInfo method ? (string)method.Invoke(null, args)! : (string)((PropertyInfo)member).GetValue(null)!;
            // A text equal to the member's own name is taken to mean the key was not found in the
            // catalogue.
            Assert.False(text == member.Name, $"{member.Name}: no text in the catalogue");
            Assert.All(args, a => Assert.Contains((string)a, text));
            Assert.DoesNotMatch(new Regex(@"\{\w+\}"), text);
        }
    }
}
