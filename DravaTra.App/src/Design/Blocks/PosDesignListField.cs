using System.Text.Json.Nodes;
namespace DravaTra.App.Design.Blocks;
/// <summary>One field of the Taking list's field set, for the editor: whether it shows, whether it is
/// forced on, and the ready-made ops that toggle it and move it up or down.</summary>
public sealed record PosDesignListField(string Id, bool On, bool Required,
    JsonObject Toggle, JsonObject Up, JsonObject Down);
