namespace Garvora.Core.Update;

/// <summary>Почему не удалось обновиться.</summary>
public enum UpdateFailure
{
    Installer,
    Server,
    Checksum,
    Storage,
}
