/*
 * Three print document layouts; Steps is zero and therefore the default.
 */
namespace DravaTra.App.Session;

public enum PrintDocsLayout
{
    Steps = 0,
    Duo = 1,
    Trio = 2,
}
