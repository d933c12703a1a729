using System.Collections.Generic;

namespace DravaTra.App.Design.Save;

/// <summary>O tela que tem a workspace ligada à estação, para o texto do choice (Q11 fundo).</summary>
public sealed record PosDesignRegister(string Id, string Name, string Form,
    System.DateTimeOffset? LastSeen, bool Retired);

/// <summary>Outra workspace no register (o outro destino do SaveAs).</summary>
public sealed record PosDesignOtherScreen(string Id, string Name, string Form);

/// <summary>O que o save descobriu e o operador escolheu (Q11). DeviceName escapa — a UI traduz o workspace name e compõe.</summary>
public sealed record PosDesignSaveChoice(
    bool EditingProfile,
    string WorkspaceId, string WorkspaceName,
    string? TargetId, string? TargetName,
    bool WorkspaceOption, string? DeviceName,
    int Affected, IReadOnlyList<PosDesignOtherScreen> Others,
    bool Rebind, bool DropsProfile,
    bool AffectedKnown = true);

/// <summary>O desenho final do outcome (Q12 fundo): UM texto, com a próxima ação.</summary>
public sealed record PosDesignSaveView(
    string Outcome, string TextKey, string? Id,
    PosDesignSaveNext Next, string? Code = null);

/// <summary>Uma linha do painel de profiles (Q4 fundo): data contra os devices do register.</summary>
public sealed record PosDesignProfileRow(
    string WorkspaceId, string Name,
    string? DeviceId, string? DeviceName, string Form,
    string At, bool LongOffline, bool Orphan);
