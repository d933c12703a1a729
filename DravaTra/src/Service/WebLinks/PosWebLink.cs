namespace DravaTra.Service.WebLinks;

/// <summary>One web page the cashier can open from the register: its id, label and https address.</summary>
public sealed record PosWebLink(string Id, string Label, string Url);
