/*
 * Four Z retry stages; the zero default is ZFailed, not Retried.
 */
namespace DravaTra.App.Session;

public enum ZRetryStage
{
    ZFailed = 0,
    ZUnknown = 1,
    ZDoneNoRetry = 2,
    Retried = 3,
}
