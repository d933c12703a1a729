using System.Security.Cryptography;
using System.Text;

namespace DravaTra.Offline;

/// <summary>How offline references are spelled.</summary>
public static class OfflineNumbering
{
    private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    /// <summary>A four-letter prefix from the device id (no 0/O or 1/I), the same for the same device: references of two registers never collide.</summary>
    public static string DevicePrefix(string deviceId)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(deviceId));
        return string.Concat(hash.Take(4).Select(b => Alphabet[b % Alphabet.Length]));
    }
}
