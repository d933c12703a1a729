using System.Globalization;
using DravaTra.OrderLifecycle;

namespace DravaTra.Taking;

/// <summary>Labels of template commands that depend on the ticket.</summary>
public static class PosTemplateCommandLabels
{
    /// <summary>"Fire Main (3)" for the next held course (its name, else its number), or the plain label when nothing is held.</summary>
    public static string FireCourseLabel(PosTemplateCommandTexts t, PosFireCourse.Step? next) =>
        next is { LineIds.Count: > 0 } n
            ? t.FireCourseLines.Replace("{course}", n.Name ?? n.Course.ToString(CultureInfo.CurrentCulture), StringComparison.Ordinal)
                .Replace("{n}", n.LineIds.Count.ToString(CultureInfo.CurrentCulture), StringComparison.Ordinal)
            : t.FireCourseNone;
}
