/*
 * Routes focus on designer text fields to one of three input surfaces: the system touch keyboard,
 * a built-in keyboard pad, or a numeric pad. Attach stores each field's kind and locale as
 * attached properties. It also wires input events that record whether focus came from touch, mouse
 * or something else. On focus, Open asks the policy for a decision and dispatches it. A single
 * private presenter holds the one on-screen surface (adorner, field and window) and is also
 * registered as the touch keyboard fallback on Loaded. The environment check reads touch hardware,
 * the lock state and a kiosk flag from the registry that is cached for the process.
 */
using Garvora.Core.ScreenLock;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Keyboard;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DravaTra.App.Design.TextInput;

using Strings = DravaTra.App.Strings.PosAppStrings;

/// <summary>빌더 + 기본 POS의 디자인 텍스트 필드 가상 키보드 매개.</summary>
internal static class PosDesignTextInput
{
    /// <summary>레지스트리에서 읽은 OS 잠금(키오스크) 여부 캐시.</summary>
    private static bool? _osKiosk;

    /// <summary>화면 잠금 여부 감지. 없으면 창의 Topmost 값을 사용합니다.</summary>
    public static System.Func<bool>? LockProbe { get; set; }

    /// <summary>마지막으로 내린 입력 방식 결정.</summary>
    public static PosTextInputDecision? LastDecision { get; private set; }

    /// <summary>로캘에 맞는 가상 키보드 문구 테이블.</summary>
    internal static PosDesignKeyboardTexts KeyboardTexts(string locale)
    {
        // Only the primary language subtag is kept, so "en-US" and "en_us" both become "en". A
        // null or empty locale becomes an empty string, which selects the plain table lookup
        // instead of a per-language one.
        var l = (locale ?? "").ToLowerInvariant().Split('-', '_')[0];
        if (l == "ge") l = "ka";
        return PosDesignKeyboardTexts.For(k =>
            l.Length == 0 ? Strings.Table[k] : Strings.Table.Get(k, l));
    }

    /// <summary>환경 변수 또는 "--register-keyboard" 인수로 내장 키보드를 강제합니다.</summary>
    private static bool ForceRegister =>
        Environment.GetEnvironmentVariable("DRAVATRA_REGISTER_KEYBOARD") == "1" ||
        Environment.GetCommandLineArgs()
            .Contains("--register-keyboard", StringComparer.OrdinalIgnoreCase);

    /// <summary>필드에 종류와 로캘을 붙이고 포커스 경로에 따라 키보드를 엽니다.</summary>
    public static void Attach(TextBox field, PosDesignFieldKind kind, string locale)
    {
        // A field that already carries a kind is skipped, so a second Attach adds no duplicate
        // handlers and the first kind and locale stay.
        if (field.GetValue(KindProperty) is PosDesignFieldKind) return;
        field.SetValue(KindProperty, kind);
        field.SetValue(LocaleProperty, locale);
        // A MaxLength of zero means unlimited on a TextBox, so the policy limit is applied only
        // when no limit was set earlier.
        if (field.MaxLength == 0)
            field.MaxLength = PosDesignTextInputPolicy.MaxLength(kind);
        TouchKeyboard.SetScope(field,
            kind == PosDesignFieldKind.Numeric ? TextEntryKind.Numeric : TextEntryKind.Text);
        if (kind == PosDesignFieldKind.Numeric)
            PosNumericField.Set(field, false);

        // These locals are captured by the handlers below, so each attached field tracks its own
        // last input source and its time in milliseconds.
        var trigger = PosFocusTrigger.Other;
        long triggerAt = 0;

        void Note(PosFocusTrigger t)
        {
            // 터치 직후 합성된 마우스 이벤트는 터치로 둡니다.
            if (t == PosFocusTrigger.Mouse && trigger == PosFocusTrigger.Touch &&
                Environment.TickCount64 - triggerAt < 600)
                return;
            // Example: touch at 1000 ms and a mouse event at 1200 ms gives 200 < 600, so it stays
            // Touch; a mouse event at 1700 ms overwrites it.
            trigger = t;
            triggerAt = Environment.TickCount64;
        }

        // A recorded trigger goes stale 800 ms after it was noted, so focus that arrives later
        // (for example by keyboard) is reported as Other.
        PosFocusTrigger Current() =>
            Environment.TickCount64 - triggerAt >= 800 ? PosFocusTrigger.Other : trigger;

        field.PreviewTouchDown += (_, _) => Note(PosFocusTrigger.Touch);
        field.PreviewStylusDown += (_, _) => Note(PosFocusTrigger.Touch);
        // A mouse event that carries a StylusDevice came from a pen or touch, so it is counted as
        // Touch.
        field.PreviewMouseDown += (_, e) =>
            Note(e.StylusDevice == null ? PosFocusTrigger.Mouse : PosFocusTrigger.Touch);
        // Install runs on every Loaded, but it only fills hooks that are still unset.
        field.Loaded += (_, _) => Install();
        // Deferred to Input priority so focus can settle first; the IsKeyboardFocused check drops
        // the open if focus already moved on.
        field.GotKeyboardFocus += (_, _) =>
            field.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (field.IsKeyboardFocused) Open(field, Current());
            }));
        // Tapping a field that already has focus raises no new GotKeyboardFocus, so touch-up
        // reopens the keyboard when the presenter is not showing it for this field.
        field.PreviewTouchUp += (_, _) =>
        {
            if (field.IsKeyboardFocused && !Presenter.IsShownFor(field))
                Open(field, PosFocusTrigger.Touch);
        };
        field.LostKeyboardFocus += (_, e) =>
        {
            // When focus moves to another attached field, hiding is skipped so ShowRegister can
            // reuse the pad that is already shown.
            if (e.NewFocus is TextBox next && next.GetValue(KindProperty) is PosDesignFieldKind)
                return;
            // The hide is deferred, and HideIfFor checks focus again, so focus that returns to
            // this field keeps the surface up.
            field.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                new Action(() => Presenter.HideIfFor(field)));
        };
        // Hides at once on unload so the adorner does not outlive its field.
        field.Unloaded += (_, _) => Presenter.HideIfFor(field);
    }

    /// <summary>정책에 따라 시스템 키보드, 내장 키보드 또는 숫자 패드를 엽니다.</summary>
    public static PosTextInputDecision Open(TextBox field, PosFocusTrigger trigger)
    {
        // A field that was never attached is treated as Register kind.
        var kind = field.GetValue(KindProperty) as PosDesignFieldKind?
                   ?? PosDesignFieldKind.Register;
        var d = PosDesignTextInputPolicy.Decide(kind, trigger, CurrentEnvironment(field));
        LastDecision = d;
        switch (d.Mode)
        {
            case PosTextInputMode.System:
                // If the system keyboard cannot be shown, the built-in pad is used, and
                // LastDecision is replaced so it reflects what actually appeared.
                if (!TouchKeyboard.Show(field))
                    LastDecision = d = OpenRegister(field, kind);
                break;
            case PosTextInputMode.Register:
                Presenter.ShowRegister(field, kind, (string)field.GetValue(LocaleProperty));
                break;
            case PosTextInputMode.Numpad:
                Presenter.ShowNumpad(field, (string)field.GetValue(LocaleProperty));
                break;
        }
        return d;
    }

    private static PosTextInputDecision OpenRegister(TextBox field, PosDesignFieldKind kind)
    {
        Presenter.ShowRegister(field, kind, (string)field.GetValue(LocaleProperty));
        // Shows the built-in pad, then returns the policy's post-failure decision instead of the
        // original one.
        return PosDesignTextInputPolicy.AfterSystemFailure();
    }

    public static PosKbEnvironment CurrentEnvironment(FrameworkElement field)
    {
        var window = Window.GetWindow(field);
        // A set LockProbe decides even when it returns false; Topmost is used only without a
        // probe, and a field with no window counts as unlocked.
        var locked = LockProbe?.Invoke() ?? window?.Topmost == true;
        var force = ForceRegister;
        return new PosKbEnvironment(
            force || HasTouch(), TouchKeyboard.IsSystemInstalled, locked, OsKiosk(), force);
    }

    private static bool HasTouch()
    {
        // If tablet enumeration throws InvalidOperationException or Win32Exception, the machine is
        // treated as having no touch.
        try
        {
            foreach (TabletDevice device in Tablet.TabletDevices)
                if (device.Type == TabletDeviceType.Touch) return true;
        }
        catch (Exception e) when (e is InvalidOperationException or Win32Exception)
        {
        }
        return false;
    }

    private static bool OsKiosk()
    {
        // The first result is cached for the process lifetime, including false after a failed
        // read, so later registry changes need a restart.
        if (_osKiosk is bool cached) return cached;
        try
        {
            // A missing key yields null values, which are passed to Parse as they are.
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Garvora\Pos");
            var mode = ScreenOsLock.Parse(
                key?.GetValue("OsLock") as string,
                key?.GetValue("Account") as string,
                Environment.UserName);
            // Any parsed mode other than Off counts as kiosk.
            _osKiosk = mode != ScreenOsLockMode.Off;
        }
        catch (Exception e) when (e is SecurityException or UnauthorizedAccessException or IOException)
        {
            _osKiosk = false;
        }
        return _osKiosk.Value;
    }

    /// <summary>
    /// Stored as a nullable kind so an unset field reads null, which lets the `is
    /// PosDesignFieldKind` checks tell attached fields apart.
    /// </summary>
    private static readonly DependencyProperty KindProperty =
        DependencyProperty.RegisterAttached(
            "PosDesignFieldKind", typeof(PosDesignFieldKind?),
            typeof(PosDesignTextInput));
    private static readonly DependencyProperty LocaleProperty =
        DependencyProperty.RegisterAttached(
            "PosDesignFieldLocale", typeof(string), typeof(PosDesignTextInput));

    /// <summary>
    /// One presenter serves every field, so at most one keyboard or numpad is shown at a time
    /// across all windows.
    /// </summary>
    private static readonly KeyboardPresenter Presenter = new();

    /// <summary>TouchKeyboard에 내장 키보드 대체와 시스템 키보드 차단 조건을 한 번만 등록합니다.</summary>
    private static void Install()
    {
        // ??= keeps any hooks registered earlier, so only the first registration takes effect.
        TouchKeyboard.Fallback ??= Presenter;
        // Evaluated on each call; without a probe it uses the application's main window, not the
        // field's window.
        TouchKeyboard.SystemBlocked ??=
            () => ForceRegister || OsKiosk()
                || (LockProbe?.Invoke()
                    ?? Application.Current?.MainWindow?.Topmost == true);
    }

    /// <summary>창 하단 장식 계층에 내장 키보드 또는 숫자 패드를 띄웁니다.</summary>
    private sealed class KeyboardPresenter : TouchKeyboard.ITouchKeyboardFallback
    {
        private BottomAdorner? _adorner;
        private Window? _window;
        private TextBox? _field;
        private PosDesignKeyboardPad? _pad;

        public bool IsVisible => _adorner != null;

        public bool IsShownFor(TextBox field) =>
            _adorner != null && ReferenceEquals(_field, field);

        public bool Show(IInputElement target)
        {
            // As a fallback, the target may not be a TextBox, so the focused element is tried
            // next.
            var field = target as TextBox
                ?? Keyboard.FocusedElement as TextBox;
            if (field == null) return false;

            var kind = field.GetValue(KindProperty) as PosDesignFieldKind?
                       ?? PosDesignFieldKind.Register;
            // Numeric fields and fields flagged by PosNumericField get the numpad; other fields
            // get the keyboard pad, using the current UI culture when no locale is stored.
            if (kind == PosDesignFieldKind.Numeric || PosNumericField.Is(field))
                ShowNumpad(
                    field,
                    (string?)field.GetValue(LocaleProperty));
            else
                ShowRegister(
                    field,
                    kind,
                    (string?)field.GetValue(LocaleProperty)
                        ?? CultureInfo.CurrentUICulture.Name);
            // Returns false when Present gave up because the window content or its adorner layer
            // was missing.
            return _adorner != null;
        }

        public void Hide()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            // Reporting height 0 tells TouchKeyboard that the window is no longer covered.
            if (_window != null) TouchKeyboard.ReportOverlay(_window, 0);
            _adorner = null;
            _field = null;
            _window = null;
        }

        public void HideIfFor(TextBox field)
        {
            // Hides only if the presenter still targets this field and focus has not returned
            // inside it.
            if (ReferenceEquals(_field, field) && !field.IsKeyboardFocusWithin)
                Hide();
        }

        /// <summary>이미 떠 있는 패드는 필드 간에 재사용하고 Shift 상태만 갱신합니다.</summary>
        public void ShowRegister(
            TextBox field, PosDesignFieldKind kind, string locale)
        {
            // Shift starts on only for kinds that want a capital start and only while the field is
            // empty.
            var cap = PosDesignTextInputPolicy.CapitalStart(kind) &&
                      string.IsNullOrEmpty(field.Text);
            var state = PosKbState.For(locale, cap);

            // If the pad is still displayed, it is retargeted by changing _field (the pad reads
            // its target through a closure) and keeps its state except Shift.
            if (_pad != null && _adorner?.Child == _pad)
            {
                _field = field;
                _pad.Reset(_pad.State with { Shift = state.Shift });
                return;
            }

            // The Hide callback lets the pad close the whole surface by itself.
            _pad = new PosDesignKeyboardPad(
                PosDesignTextInput.KeyboardTexts(locale), locale, state,
                () => _field, Hide);
            Present(field, _pad);
        }

        public void ShowNumpad(TextBox field, string locale)
        {
            // The decimal separator comes from the current culture, not from the locale argument.
            var decimalSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var pad = new DravaTra.App.Screens.PosNumpadPad(
                DravaTra.Taking.PosNumpadTexts.For(locale), decimalSep,
                () => _field, _ => null, _ => { }, _ => { }, () => null, Hide,
                popup: true, blockId: null);
            // Right alignment makes BottomAdorner place the numpad at the right edge at its
            // desired width.
            var body = new Border { Child = pad, Padding = new Thickness(8), MaxWidth = 420, HorizontalAlignment = HorizontalAlignment.Right };
            body.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
            Present(field, body);
        }

        /// <summary>창 내용 위에 하단 장식을 추가하고 필드를 화면 안으로 스크롤합니다.</summary>
        private void Present(TextBox field, FrameworkElement content)
        {
            // Clearing first keeps a single surface; if the checks below fail, nothing is shown
            // and the presenter stays empty.
            Hide();
            var w = Window.GetWindow(field);
            if (w?.Content is not UIElement stage) return;
            var layer = AdornerLayer.GetAdornerLayer(stage);
            if (layer == null) return;
            _window = w;
            _field = field;
            // Before layout ActualHeight is 0, so the primary screen height is used to size the
            // pad instead.
            if (content is PosDesignKeyboardPad tall)
                tall.FitTo(w.ActualHeight > 0 ? w.ActualHeight : SystemParameters.PrimaryScreenHeight);
            // The adorner reports its child's height as it lays out, so TouchKeyboard learns how
            // much of the window is covered.
            _adorner = new BottomAdorner(stage, content, h => TouchKeyboard.ReportOverlay(w, h));
            layer.Add(_adorner);
            // Loaded priority runs after the new overlay's layout, so scrolling accounts for it.
            field.Dispatcher.BeginInvoke((Action)(() => field.BringIntoView()), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>장식 대상의 하단에 자식을 배치하고 높이가 바뀌면 보고합니다.</summary>
        private sealed class BottomAdorner : Adorner
        {
            private readonly VisualCollection _children;
            private readonly Action<double> _height;
            /// <summary>
            /// Starts at -1 so the first arrange always reports a height.
            /// </summary>
            private double _reported = -1;

            public BottomAdorner(UIElement adorned, FrameworkElement child, Action<double> height)
                : base(adorned)
            {
                Child = child;
                _height = height;
                _children = new VisualCollection(this) { child };
                IsHitTestVisible = true;
                Focusable = false;
            }

            public FrameworkElement Child { get; }
            protected override int VisualChildrenCount => _children.Count;
            protected override Visual GetVisualChild(int index) => _children[index];

            protected override Size MeasureOverride(Size constraint)
            {
                var area = AdornedElement.RenderSize;
                // Width is capped at 1100; for example, a 1920-wide window measures the child at
                // 1100 by its full height.
                Child.Measure(new Size(Math.Min(area.Width, 1100), area.Height));
                return area;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                var area = AdornedElement.RenderSize;
                // 오른쪽 정렬 자식은 원하는 폭으로 오른쪽 끝에, 그 밖에는 가운데에 둡니다.
                var t = Child.HorizontalAlignment == HorizontalAlignment.Right
                    ? Math.Min(Child.DesiredSize.Width, area.Width)
                    : Math.Min(area.Width, 1100);
                var h = Math.Min(Child.DesiredSize.Height, area.Height);
                // Example: area 1920x1080, centered child 300 high gives t=1100, x=410 and top
                // 780; a right-aligned 420-wide numpad gets x=1500.
                var x = Child.HorizontalAlignment == HorizontalAlignment.Right
                    ? area.Width - t
                    : (area.Width - t) / 2;
                Child.Arrange(new Rect(x, area.Height - h, t, h));
                // Only changes of at least 0.5 are reported, so repeated arranges at the same
                // height do not report again.
                if (Math.Abs(h - _reported) >= 0.5)
                {
                    _reported = h;
                    _height(h);
                }
                return area;
            }
        }
    }
}
