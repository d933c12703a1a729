namespace Garvora.UI.Theme;

/// <summary>The built-in themes, found by id.</summary>
public static class DravaTraThemes
{
    public static readonly DravaTraTheme Light = new("light", "Light", "light",
        0xFF2563EB, 0xFF1D4ED8, 0xFFF3F4F6, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFE5E7EB, 0xFFD1D5DB,
        0xFF111827, 0xFF374151, 0xFF6B7280, 0xFF15803D, 8);

    public static readonly DravaTraTheme Dark = new("dark", "Dark", "dark",
        0xFF3B82F6, 0xFF93C5FD, 0xFF0F172A, 0xFF1E293B, 0xFF1F2937, 0xFF334155, 0xFF475569,
        0xFFF9FAFB, 0xFFD1D5DB, 0xFF9CA3AF, 0xFF4ADE80, 8);

    public static readonly DravaTraTheme Mint = new("mint", "Mint", "light",
        0xFF0D9488, 0xFF0F766E, 0xFFF0FDFA, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFCCFBF1, 0xFF99F6E4,
        0xFF134E4A, 0xFF115E59, 0xFF5F7A77, 0xFF15803D, 12);

    public static readonly DravaTraTheme Midnight = new("midnight", "Midnight", "dark",
        0xFF8B5CF6, 0xFFC4B5FD, 0xFF0B0B1A, 0xFF16162B, 0xFF1C1C36, 0xFF2E2E4D, 0xFF44446B,
        0xFFF5F3FF, 0xFFD4D0F0, 0xFF9A96C0, 0xFF4ADE80, 6);

    /// <summary>Every theme, in picker order.</summary>
    public static readonly IReadOnlyList<DravaTraTheme> All = [Light, Dark, Mint, Midnight];

    /// <summary>The theme with this id (case-insensitive), or null.</summary>
    public static DravaTraTheme? ById(string? id) =>
        All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>The theme for an id; an unknown id falls back to the plain theme of its base, then to Light.</summary>
    public static DravaTraTheme Resolve(string? id, string? baseId) =>
        ById(id) ?? (string.Equals(baseId, "dark", StringComparison.OrdinalIgnoreCase) ? Dark : Light);
}
