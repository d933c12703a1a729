using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Garvora.Device.Bridge;

/// <summary>
/// HTTP clients for bridge calls. With a fingerprint the client speaks HTTPS and accepts only the
/// certificate whose SHA-256 matches it (the bridge's certificate is self-signed, so the chain is
/// not checked); a different certificate is reported to <see cref="LanCertWatch.Default"/> and
/// fails the request. Without one it is plain HTTP (the local bridge on 127.0.0.1). No proxy.
/// </summary>
public static class LanHttp
{
    public static HttpClient Client(string? fingerprint = null, TimeSpan? timeout = null)
    {
        var handler = new SocketsHttpHandler { UseProxy = false, ConnectTimeout = TimeSpan.FromSeconds(3) };
        if (fingerprint is not null)
        {
            var pinned = LanTls.Normalize(fingerprint);
            handler.SslOptions.RemoteCertificateValidationCallback = (_, cert, _, _) =>
            {
                if (cert is null) return false;
                var presented = Convert.ToHexString(SHA256.HashData(cert.GetRawCertData()));
                if (presented == pinned) return true;
                var change = new LanCertChange(pinned, presented);
                LanCertWatch.Default.Changed.Value = change;
                throw new LanCertChangedException(change);
            };
        }
        return new HttpClient(handler) { Timeout = timeout ?? TimeSpan.FromSeconds(15) };
    }

    /// <summary>https://host:port for a pinned bridge, http://host:port otherwise.</summary>
    public static string BaseUrl(string host, int port, string? fingerprint)
    {
        var h = host.Contains(':') && !host.StartsWith('[') ? "[" + host + "]" : host;
        return (fingerprint is null ? "http://" : "https://") + h + ":" + port;
    }
}
