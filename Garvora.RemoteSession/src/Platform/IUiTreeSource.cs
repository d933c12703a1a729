/*
 * Supplies a UI tree snapshot on each Collect call.
 */
namespace Garvora.RemoteSession.Platform;

/// <summary>界面树来源。</summary>
public interface IUiTreeSource
{
    UiTreeSnapshot Collect();
}
