namespace DravaTra.Service.WebLinks;

/// <summary>Why a web link is refused.</summary>
public enum PosLinkReject
{
    /// <summary>Not an absolute web address.</summary>
    Invalid,
    NotHttps,
    /// <summary>The address carries a user name or password.</summary>
    Credentials,
    /// <summary>The host is not on the location's allowed domains.</summary>
    DomainNotAllowed,
}
