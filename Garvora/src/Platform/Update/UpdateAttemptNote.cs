using System.Text.Json;

namespace Garvora.Platform.Update;

/// <summary>Запись о начатой установке: какая версия и когда; читается при следующем запуске.</summary>
public sealed record UpdateAttempt(string Version, DateTimeOffset At);

/// <summary>Файл <c>update-attempt.json</c>: переживает перезапуск, чтобы новый запуск узнал, удалась ли установка.</summary>
public sealed class UpdateAttemptNote(string path)
{
    public void Save(string version, DateTimeOffset at)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(new UpdateAttempt(version, at)));
    }

    /// <summary>Записанная попытка; null — нет или файл испорчен.</summary>
    public UpdateAttempt? Load()
    {
        try { return File.Exists(path) ? JsonSerializer.Deserialize<UpdateAttempt>(File.ReadAllText(path)) : null; }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { return null; }
    }

    public void Clear()
    {
        try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
