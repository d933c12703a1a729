/*
 * Supplies the offline station's wording. Each member looks its key up in the shared PosText
 * table, with the English string as fallback, and fills named placeholders through T.
 * AutonomyLogic decides which text applies; this class only words it. Properties hold fixed texts,
 * while methods take the values for their placeholders.
 */
using Garvora.Core.Support;

namespace DravaTra.Autonomy;

/// <summary>
/// Words of the offline station (readiness card, PIN unlock, refusals), read by key from the app's
/// table with English fallbacks; <c>{name}</c> placeholders are filled here.
/// </summary>
public sealed class AutonomyTexts(PosText text)
{
    /// <summary>
    /// Starts from the table text and replaces each "{Key}" in turn with its value, formatted in
    /// the current culture and matched ordinally. A placeholder with no matching argument stays as
    /// written. For example, AutonomyLeft(3) on the English fallback gives "3 days of offline work
    /// left".
    /// </summary>
    private string T(string key, string en, params (string Key, object Value)[] args) =>
        args.Aggregate(text[key, en], (s, a) => s.Replace("{" + a.Key + "}", Convert.ToString(a.Value, System.Globalization.CultureInfo.CurrentCulture), StringComparison.Ordinal));

    public string ErrUnavailable => T("AutonomyErrUnavailable", "Offline mode is not available on this device");
    public string ErrNetwork => T("AutonomyErrNetwork", "No connection to the cloud");
    public string ErrNotSignedIn => T("AutonomyErrNotSignedIn", "Sign in first");
    public string ErrNotProvisioned => T("AutonomyErrNotProvisioned", "This register is not registered for offline work");
    public string ErrProvisionRequired => T("AutonomyErrProvisionRequired", "Register this register first");
    public string ErrAutonomyDisabled => T("AutonomyErrAutonomyDisabled", "Offline work is switched off for this location");
    public string ErrDelegationRight => T("AutonomyErrDelegationRight", "You have no right to delegate this register");
    public string ErrDelegationNotGranted => T("AutonomyErrDelegationNotGranted", "No administrator has been delegated on this register");
    public string ErrChallenge => T("AutonomyErrChallenge", "The device key check failed");
    public string ErrKeyInUse => T("AutonomyErrKeyInUse", "This device key is registered to another register");
    public string ErrRetired => T("AutonomyErrRetired", "This register was retired");
    /// <summary>
    /// Wording for exceptions and refusal codes that AutonomyLogic does not recognise; it receives
    /// the code, "?" for a null code, or the exception message.
    /// </summary>
    public string ErrGeneric(string code) => T("AutonomyErrGeneric", "Error: {code}", ("code", code));
    public string ProvisionedYes => T("AutonomyProvisionedYes", "Registered for offline work");
    public string ProvisionedNo => T("AutonomyProvisionedNo", "Not registered for offline work");
    public string KeyMissing => T("AutonomyKeyMissing", "No device key yet");
    public string KeyLost => T("AutonomyKeyLost", "The device key is lost: register again");
    public string DeviceRevoked => T("AutonomyDeviceRevoked", "This device was revoked");
    public string BundleNone => T("AutonomyBundleNone", "No offline data yet");
    /// <summary>
    /// The version is a long formatted in the current culture; the date arrives already formatted
    /// by the caller's date function.
    /// </summary>
    public string BundleUntil(long version, string date) => T("AutonomyBundleUntil", "Offline data v{n}, valid until {date}", ("n", version), ("date", date));
    public string BundleExpired(string date) => T("AutonomyBundleExpired", "Offline data expired on {date}", ("date", date));
    public string AutonomyDays(int days) => T("AutonomyAutonomyDays", "Works offline up to {n} days", ("n", days));
    /// <summary>
    /// The count comes from integer division, so it reads 0 when less than a day remains.
    /// </summary>
    public string AutonomyLeft(long days) => T("AutonomyAutonomyLeft", "{n} days of offline work left", ("n", days));
    public string PeopleCount(int n) => T("AutonomyPeopleCount", "People on the register: {n}", ("n", n));
    public string NeedsPin(string names) => T("AutonomyNeedsPin", "No PIN yet: {names}", ("names", names));
    public string AllPinsReady => T("AutonomyAllPinsReady", "Everyone has a PIN");
    public string CanDelegate(string names) => T("AutonomyCanDelegate", "Administrators here: {names}", ("names", names));
    /// <summary>
    /// The fallback has no space before {names}, so any argument must bring its own separator; the
    /// readiness card passes "", so the sentence ends at "yet".
    /// </summary>
    public string DelegationMissing(string names) => T("AutonomyDelegationMissing", "No administrator can act offline yet{names}", ("names", names));
    public string ClockDistrust(string reason) => T("AutonomyClockDistrust", "The device clock is doubtful: {reason}", ("reason", reason));
    public string WrongPin => T("AutonomyWrongPin", "Wrong PIN");
    /// <summary>
    /// AutonomyLogic passes at least 1, so the pad never asks to wait 0 s.
    /// </summary>
    public string WaitSeconds(long n) => T("AutonomyWaitSeconds", "Try again in {n} s", ("n", n));
    /// <summary>
    /// The time arrives already formatted by the caller's time function.
    /// </summary>
    public string LockedUntil(string time) => T("AutonomyLockedUntil", "Too many attempts: locked until {time}", ("time", time));
    public string RefusedPinNotSet => T("AutonomyRefusedPinNotSet", "No PIN is set for this person");
    public string RefusedRevoked => T("AutonomyRefusedRevoked", "This person's access was revoked");
    public string RefusedExpired => T("AutonomyRefusedExpired", "The offline data has expired: connect to the cloud");
    public string RefusedNotYet => T("AutonomyRefusedNotYet", "The offline data is not valid yet: check the clock");
    public string RefusedPinFormat => T("AutonomyRefusedPinFormat", "The PIN must be 4 digits");
    public string RefusedOther => T("AutonomyRefusedOther", "The register refused the unlock");
}
