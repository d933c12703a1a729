using DravaTra.App.Ui;

namespace Garvora.Device.Security;

/// <summary>
/// The face of a split option tile (quantity multiplier, sticky variant): the label it shows,
/// whether a choice is armed (the face is then accented), the picks, and the command's test id
/// with the automation tail its arrow and list are named by. It turns into the
/// <see cref="PosChoiceSpec"/> the split control is built from.
/// </summary>
internal sealed record PosChoiceSplit(string Display, bool Armed, IReadOnlyList<PosChoiceItem> Items, string TestId, string Tail)
{
    public static implicit operator PosChoiceSpec(PosChoiceSplit s) =>
        new(s.TestId + "-choice", s.Display, s.Display, s.Armed, s.Items)
        {
            CurrentTestId = s.TestId,
            MoreTestId = s.Tail + "-more",
            ListTestId = s.Tail + "-list",
        };
}
