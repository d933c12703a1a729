/*
 * Adapts one WPF window for a remote session. It renders the main window, plus overlapping owned
 * dialogs and popups on the same dispatcher, into a single Pbgra32 buffer. It walks their visual
 * trees into a snapshot of nodes that have automation ids, and runs tap, long-press, swipe,
 * scroll, text, key and nav commands against those nodes. Collect rebuilds two node-keyed maps
 * that Execute resolves against, so commands only work with nodes from the latest Collect.
 * Surfaces orders the surfaces with device-pixel offsets for capture, walking and hit testing.
 * Watcher turns window, session and input events into host signals and clears the blank state that
 * Capture sets.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Platform;

namespace Garvora.RemoteSession.Wpf;

/// <inheritdoc cref="IFrameSource"/>
/// <inheritdoc cref="IUiTreeSource"/>
/// <inheritdoc cref="ICommandSink"/>
public sealed partial class WpfWindowHost : IFrameSource, IUiTreeSource, ICommandSink
{
    /// <summary>
    /// Walk checks its cap against the shared node list, so the cap is a running total across
    /// surfaces. The main surface is walked first with this cap, then each overlay with 2000. If
    /// the main surface fills 1800 nodes, all overlays together can add at most 200 more.
    /// </summary>
    public const int MainNodesMax = 1800;
    /// <summary>
    /// Interval of the watcher's timer. Any number of layout updates within one interval produce at
    /// most one Dirty signal on the next tick.
    /// </summary>
    public const int DirtyCoalesceMs = 100;
    /// <summary>
    /// Minimum gap, in milliseconds, between re-render probes while the output is marked blank.
    /// </summary>
    public const int BlankProbeMs = 1000;
    /// <summary>
    /// Handle to the non-public ButtonBase.OnClick. Activate invokes it so a button runs its own
    /// click handling instead of only raising the Click event. Activate still checks it for null
    /// and then raises ClickEvent directly.
    /// </summary>
    private static readonly MethodInfo ButtonOnClick = typeof(ButtonBase).GetMethod("OnClick",
        BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// Maps remote key names to WPF keys for KeyPress. A name not listed here goes in as text when
    /// it is one character or one surrogate pair; any other name is rejected.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, System.Windows.Input.Key> Keys =
        new Dictionary<string, System.Windows.Input.Key>
        {
            ["Enter"] = System.Windows.Input.Key.Enter, ["Escape"] = System.Windows.Input.Key.Escape,
            ["Tab"] = System.Windows.Input.Key.Tab, ["Backspace"] = System.Windows.Input.Key.Back,
            ["Delete"] = System.Windows.Input.Key.Delete, ["ArrowUp"] = System.Windows.Input.Key.Up,
            ["ArrowDown"] = System.Windows.Input.Key.Down, ["ArrowLeft"] = System.Windows.Input.Key.Left,
            ["ArrowRight"] = System.Windows.Input.Key.Right, ["PageUp"] = System.Windows.Input.Key.PageUp,
            ["PageDown"] = System.Windows.Input.Key.PageDown, ["Home"] = System.Windows.Input.Key.Home,
            ["End"] = System.Windows.Input.Key.End, ["F1"] = System.Windows.Input.Key.F1,
            ["F2"] = System.Windows.Input.Key.F2, ["F3"] = System.Windows.Input.Key.F3,
            ["F4"] = System.Windows.Input.Key.F4, ["F5"] = System.Windows.Input.Key.F5,
            ["F6"] = System.Windows.Input.Key.F6, ["F7"] = System.Windows.Input.Key.F7,
            ["F8"] = System.Windows.Input.Key.F8, ["F9"] = System.Windows.Input.Key.F9,
            ["F10"] = System.Windows.Input.Key.F10, ["F11"] = System.Windows.Input.Key.F11,
            ["F12"] = System.Windows.Input.Key.F12,
        };

    /// <summary>
    /// Agent-driven delivery runs inside Synthetic.Enter scopes. While IsActive is true,
    /// Watcher.OnInput does not report routed input as client activity.
    /// </summary>
    public SyntheticInput Synthetic { get; } = new();

    private readonly Window _window;
    private readonly IRemoteMarks _marks;
    private readonly WpfHostOptions _opt;
    /// <summary>
    /// Written by OnSession, which may run outside the window's dispatcher. It is read on the UI
    /// thread by IsHidden and OutputBack.
    /// </summary>
    private volatile bool _sessionLocked;
    /// <summary>
    /// Set by Capture when the composed frame is blank. While it is set, IsHidden is true, so
    /// WindowSize and Capture return null without rendering. Only the watcher's probe through
    /// OutputBack clears it.
    /// </summary>
    private bool _blank;
    /// <summary>
    /// One rendered surface. OffX and OffY are device pixels from the main root's top-left corner
    /// to this surface's root. Main marks the main window's root.
    /// </summary>
    private sealed record Surface(FrameworkElement Root, double OffX, double OffY, bool Main);
    /// <summary>
    /// Both maps use reference equality on UiNode and are cleared at the start of each Collect. A
    /// node instance from an earlier snapshot therefore misses in Run and gets node_missing.
    /// </summary>
    private readonly Dictionary<UiNode, Surface> _refs = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<UiNode, FrameworkElement> _els = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Recursion limit for Painted below the element being measured. At this depth an element
    /// counts at its full bounds.
    /// </summary>
    private const int PaintDepthMax = 12;

    /// <summary>
    /// Options default to a fresh WpfHostOptions, so the Screen, AtRoot and Back callbacks may all
    /// be absent.
    /// </summary>
    public WpfWindowHost(Window window, IRemoteMarks marks, WpfHostOptions? options = null)
    {
        _window = window;
        _marks = marks;
        _opt = options ?? new();
    }

    /// MAIN element only (never an overlay) — size authority
    private FrameworkElement? MainRoot() =>
        VisualTreeHelper.GetChildrenCount(_window) > 0 ? VisualTreeHelper.GetChild(_window, 0) as FrameworkElement : null;

    /// <summary>
    /// DPI scale of the window, used everywhere to convert between device-independent units and
    /// device pixels.
    /// </summary>
    private DpiScale Dpi() => VisualTreeHelper.GetDpi(_window);

    /// <summary>
    /// Blank output counts as hidden just like minimised, invisible or session-locked. This means a
    /// single flag gates both sizing and capture.
    /// </summary>
    private bool IsHidden() => !_window.IsVisible || _window.WindowState == WindowState.Minimized
                            || _sessionLocked || _blank;

    /// <summary>
    /// Size of the main root in device pixels. For example, 800×600 DIP at a scale of 1.25 gives
    /// 1000×750.
    /// </summary>
    public (int Width, int Height)? WindowSize()
    {
        // Null when hidden or before the main root has been laid out with a nonzero size. Capture
        // and Collect both stop early on null.
        if (IsHidden() || MainRoot() is not { ActualWidth: > 0, ActualHeight: > 0 } root)
            return null;
        var dpi = Dpi();
        return ((int)Math.Round(root.ActualWidth * dpi.DpiScaleX), (int)Math.Round(root.ActualHeight * dpi.DpiScaleY));
    }

    /// Main window plus every visible top-level surface belonging to it: owned windows (dialogs,
    /// group-name prompts) and popups (menus, ComboBox drop-downs) whose owner is the main window.
    /// Offsets are device px relative to the main root.
    private List<Surface> Surfaces()
    {
        // The list starts empty. An empty result makes Capture return null.
        var list = new List<Surface>();
        // A root without a PresentationSource is not connected to a window, so no surface is
        // reported.
        if (MainRoot() is not { } root || PresentationSource.FromVisual(root) is null)
            return list;
        // The main surface is always added first. Capture paints later entries over it, and At
        // searches from the end so the topmost surface wins.
        list.Add(new Surface(root, 0, 0, true));
        Point origin;
        // PointToScreen throws InvalidOperationException for a visual that is not connected. In
        // that case only the main surface is returned.
        try { origin = root.PointToScreen(new Point(0, 0)); }
        catch (InvalidOperationException) { return list; }
        var dpi = Dpi();
        // Main extent in device pixels, used for the overlap test below.
        var mw = root.ActualWidth * dpi.DpiScaleX;
        var mh = root.ActualHeight * dpi.DpiScaleY;
        // CurrentSources lists every presentation source in the process, not just this window's,
        // hence the filters below.
        foreach (var hs in PresentationSource.CurrentSources.OfType<HwndSource>())
        {
            // Skips disposed sources, non-FrameworkElement roots, the main window itself,
            // invisible or zero-sized roots, and roots owned by another dispatcher thread, whose
            // elements cannot be touched from this one.
            if (hs.IsDisposed || hs.RootVisual is not FrameworkElement fe
                || ReferenceEquals(fe, _window) || !fe.IsVisible
                || fe.ActualWidth <= 0 || fe.ActualHeight <= 0
                || fe.Dispatcher != _window.Dispatcher)
                continue;
            // A popup's root is used as-is. An owned window is replaced by its first visual child,
            // the same way MainRoot treats the main window.
            FrameworkElement surfaceRoot = fe;
            if (fe is Window w)
            {
                // Only this window's own dialogs/pickers; never another app window.
                if (!ReferenceEquals(w.Owner, _window) || w.WindowState == WindowState.Minimized
                    || VisualTreeHelper.GetChildrenCount(w) == 0
                    || VisualTreeHelper.GetChild(w, 0) is not FrameworkElement moi)
                    continue;
                // Popups are not filtered by owner. Any PopupRoot on this dispatcher that overlaps
                // the main window is included.
                surfaceRoot = moi;
            }
            else if (fe.GetType().Name != "PopupRoot")
                continue;
            // Surfaces lying entirely outside the main window are skipped.
            Point p;
            // PointToScreen yields device pixels, so the offsets below are in device pixels too.
            try { p = surfaceRoot.PointToScreen(new Point(0, 0)); }
            catch (InvalidOperationException) { continue; }
            // Offset from the main root's corner. A dialog whose corner is at screen (1300, 400)
            // while the main root is at (1000, 300) gets an offset of (300, 100).
            var ox = p.X - origin.X;
            var oy = p.Y - origin.Y;
            var pw = surfaceRoot.ActualWidth * dpi.DpiScaleX;
            var ph = surfaceRoot.ActualHeight * dpi.DpiScaleY;
            // The surface is rejected when it lies wholly right of, below, left of or above the
            // main window. With the main window 1000 px wide, a popup at ox = -50 that is 40 px
            // wide ends at -10, so it is skipped.
            if (ox >= mw || oy >= mh || ox + pw <= 0 || oy + ph <= 0)
                continue;
            list.Add(new Surface(surfaceRoot, ox, oy, false));
        }
        return list;
    }

    /// <summary>
    /// Composes one frame: the main root is rendered at the window size, each overlay is rendered
    /// at its own size, and the overlays are blended in at their rounded offsets.
    /// </summary>
    public WindowCapture? Capture()
    {
        // Null while hidden, and that includes while blank, so a blank window is not re-rendered
        // here.
        if (WindowSize() is not var (W, H))
            return null;
        var surfaces = Surfaces();
        if (surfaces.Count == 0)
            return null;
        var dpi = Dpi();
        var pixels = Render(surfaces[0].Root, W, H, dpi);
        if (pixels is null)
            return null;
        // Overlays are blended in list order, so later surfaces cover earlier ones where they
        // overlap.
        for (var i = 1; i < surfaces.Count; i++)
        {
            var s = surfaces[i];
            var pw = (int)Math.Round(s.Root.ActualWidth * dpi.DpiScaleX);
            var ph = (int)Math.Round(s.Root.ActualHeight * dpi.DpiScaleY);
            if (pw <= 0 || ph <= 0)
                continue;
            if (Render(s.Root, pw, ph, dpi) is { } draw)
                PixelOps.Blend(pixels, W, H, draw, pw, ph, (int)Math.Round(s.OffX), (int)Math.Round(s.OffY));
        }
        // A blank composite sets the blank flag. From then on IsHidden is true, and this method
        // returns null until the watcher's probe sees non-blank output again.
        if (PixelOps.Blank(pixels))
        {
            _blank = true;
            return null;
        }
        // Only the horizontal scale is passed along with the frame.
        return new WindowCapture(W, H, pixels, dpi.DpiScaleX);
    }

    /// True when the main window is shown and renders non-blank pixels again
    private bool OutputBack()
    {
        // These are the same checks as IsHidden except the blank flag, which this probe exists to
        // clear.
        if (!_window.IsVisible || _window.WindowState == WindowState.Minimized || _sessionLocked)
            return false;
        if (MainRoot() is not { ActualWidth: > 0, ActualHeight: > 0 } root)
            return false;
        if (PresentationSource.FromVisual(root) is null)
            return false;
        var dpi = Dpi();
        var w = (int)Math.Round(root.ActualWidth * dpi.DpiScaleX);
        var h = (int)Math.Round(root.ActualHeight * dpi.DpiScaleY);
        if (w <= 0 || h <= 0)
            return false;
        // Only the main root is rendered here, not the overlays. Any non-blank pixel in it ends
        // the blank state.
        return Render(root, w, h, dpi) is { } pixels && !PixelOps.Blank(pixels);
    }

    /// <summary>
    /// Renders an element into a w×h Pbgra32 buffer with a stride of w×4 bytes.
    /// </summary>
    private static byte[]? Render(FrameworkElement root, int w, int h, DpiScale dpi)
    {
        // The bitmap DPI is set to 96 times the scale, so a DIP-sized element fills exactly w×h
        // pixels. At a scale of 1.5 that is 144 DPI.
        var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
            w, h, 96 * dpi.DpiScaleX, 96 * dpi.DpiScaleY, System.Windows.Media.PixelFormats.Pbgra32);
        bmp.Render(root);
        var px = new byte[w * h * 4];
        bmp.CopyPixels(px, w * 4, 0);
        return px;
    }

    /// <summary>
    /// Each call subscribes a new Watcher to the window's events. Disposing the result removes the
    /// subscriptions.
    /// </summary>
    public IDisposable Watch(IHostSignals signals) => new Watcher(this, signals);

    public UiTreeSnapshot Collect()
    {
        // Clearing both maps invalidates every node handed out by the previous snapshot.
        _refs.Clear();
        _els.Clear();
        var nodes = new List<UiNode>();
        var masks = new List<Box>();
        // While hidden the snapshot has no nodes, masks or focus tag, but still carries the Screen
        // and AtRoot values.
        if (WindowSize() is not var (W, H))
            return new UiTreeSnapshot(nodes, masks, Screen(), null, AtRoot());
        var dpi = Dpi();
        foreach (var s in Surfaces())
        {
            var cap = s.Main ? MainNodesMax : 2000;
            Walk(s, s.Root, 0, nodes, masks, dpi, (W, H), cap);
        }
        // FocusTag runs after the walk because it searches the element map that the walk has just
        // filled.
        return new UiTreeSnapshot(nodes, masks, Screen(), FocusTag(), AtRoot());
    }

    /// <summary>
    /// Optional host callback. Any exception other than OutOfMemoryException yields null.
    /// </summary>
    private string? Screen()
    {
        try { return _opt.Screen?.Invoke(); }
        catch (Exception e) when (e is not OutOfMemoryException) { return null; }
    }

    /// <summary>
    /// Defaults to true when there is no callback or when the callback throws.
    /// </summary>
    private bool AtRoot()
    {
        try { return _opt.AtRoot?.Invoke() ?? true; }
        catch (Exception e) when (e is not OutOfMemoryException) { return true; }
    }

    /// <summary>
    /// Pre-order walk of one surface's visual tree. The depth counts reported ancestors, not visual
    /// levels, so unreported wrappers do not deepen their descendants.
    /// </summary>
    private void Walk(Surface s, DependencyObject d, int depth, List<UiNode> nodes, List<Box> masks,
        DpiScale dpi, (int W, int H) win, int cap)
    {
        // Once the shared list reaches the cap, the rest of this subtree is dropped.
        if (nodes.Count >= cap)
            return;
        // An invisible UIElement hides its whole subtree, so it is pruned here.
        if (d is UIElement ue && !ue.IsVisible)
            return;
        var next = depth;
        if (d is FrameworkElement fe && fe.ActualWidth > 0 && fe.ActualHeight > 0)
        {
            // Only elements with a non-empty AutomationId become nodes. Other elements are walked
            // through.
            if (AutomationProperties.GetAutomationId(fe) is { Length: > 0 } id)
            {
                // The painted rect must overlap [0,W)×[0,H). A rect at X = -20 and 30 wide ends at
                // 10, so it is kept.
                if (PaintedPx(s, fe, dpi) is { } b && b.X + b.W > 0 && b.Y + b.H > 0
                    && b.X < win.W && b.Y < win.H)
                {
                    // The password flag lets the node's area be treated as sensitive. LabelOf
                    // never reads a password box's content.
                    var node = new UiNode(id, Role(fe), depth, b, LabelOf(fe),
                        false, fe is PasswordBox,
                        Scroll(fe));
                    // Storing the node in both maps lets Run find its element and its surface
                    // later.
                    nodes.Add(node);
                    _refs[node] = s;
                    _els[node] = fe;
                    // Descendants of a reported node sit one level deeper
                    next = depth + 1;
                }
            }
            else if (fe is PasswordBox)
            {
                // A password box without an id is still masked by its bounds
                if (BoundsPx(s, fe, dpi) is { } pb)
                    masks.Add(pb);
            }
        }
        // VisualTreeHelper accepts only Visual or Visual3D, so other objects have no children to
        // walk here.
        if (d is not Visual and not System.Windows.Media.Media3D.Visual3D)
            return;
        var n = VisualTreeHelper.GetChildrenCount(d);
        for (var i = 0; i < n; i++)
            Walk(s, VisualTreeHelper.GetChild(d, i), next, nodes, masks, dpi, win, cap);
    }

    /// Pixels actually painted onto its surface, as a window-pixel rect
    /// (origin = S.Root's top-left corner + S.OffX/S.OffY)
    private static Box? PaintedPx(Surface s, FrameworkElement fe, DpiScale dpi)
    {
        // TransformToAncestor throws InvalidOperationException when the element is not under the
        // surface root. This method then returns null and the node is not reported.
        try
        {
            // Painted works in the surface root's DIPs. A null or empty result means nothing
            // visible was drawn.
            if (Painted(s.Root, fe, 0) is not { Width: > 0, Height: > 0 } r)
                return null;
            // Converts to window pixels. For example, r.X = 10 at a scale of 1.5 with OffX = 200
            // gives 215.
            double kx = dpi.DpiScaleX, ky = dpi.DpiScaleY;
            return new Box((int)Math.Round(r.X * kx + s.OffX), (int)Math.Round(r.Y * ky + s.OffY),
                (int)Math.Round(r.Width * kx), (int)Math.Round(r.Height * ky));
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// Union of painted output, in the coordinates of `root` (must be visible).
    /// An element that paints its own background, is not a container, or lies too deep
    /// is taken at its full bounds. Containers contribute their children's union,
    /// clipped to their own bounds where the two overlap.
    private static Rect? Painted(FrameworkElement root, DependencyObject d, int depth)
    {
        // An invisible element paints nothing, and neither does a non-FrameworkElement or an
        // element with no size.
        if (d is UIElement vis && !vis.IsVisible)
            return null;
        if (d is not FrameworkElement fe || fe.ActualWidth <= 0 || fe.ActualHeight <= 0)
            return null;
        // The element's full layout rect in root coordinates, used both as a fallback and as the
        // clip below.
        var self = fe.TransformToAncestor(root).TransformBounds(new Rect(0, 0, fe.ActualWidth, fe.ActualHeight));
        var children = VisualTreeHelper.GetChildrenCount(fe);
        // Elements that are not Panel, Decorator, ContentPresenter or Control are treated as
        // leaves and counted whole. So are elements that paint a background or border, and any
        // element at the depth limit.
        if (OwnPaint(fe) || fe is not Panel and not Decorator and not ContentPresenter and not Control
            || depth >= PaintDepthMax)
            return self;
        // A childless Control still counts at full bounds, while an empty Panel, Decorator or
        // presenter counts as nothing.
        if (children == 0)
            return fe is Control ? self : null;
        Rect? u = null;
        for (var i = 0; i < children; i++)
        {
            var child = VisualTreeHelper.GetChild(fe, i);
            // A non-UIElement visual cannot be checked by the recursion, so the container is
            // counted at its full bounds.
            if (child is Visual v && v is not UIElement)
                // a non-UIElement visual cannot be measured: keep the full rect
                return self;
            // Accumulates the union of all the children's painted rects.
            if (Painted(root, child, depth + 1) is { } r)
                u = u is { } q ? Rect.Union(q, r) : r;
        }
        // A container whose children all paint nothing contributes nothing.
        if (u is not { } painted)
            return null;
        // The children's union is clipped to the container. A panel at (0,0,100,50) with children
        // at (80,0,40,20) yields (80,0,20,20). When the two are disjoint, the children's union is
        // returned unclipped.
        var hit = Rect.Intersect(painted, self);
        return hit.IsEmpty ? painted : hit;
    }

    /// Paints its own background/border regardless of its content
    private static bool OwnPaint(FrameworkElement fe) => fe switch
    {
        Panel p => p.Background is not null,
        Border b => b.Background is not null || b.BorderBrush is not null && b.BorderThickness != default,
        _ => false,
    };

    /// Full layout bounds as a window-pixel rect
    private static Box? BoundsPx(Surface s, FrameworkElement fe, DpiScale dpi)
    {
        // Unlike PaintedPx, this uses the element's full layout rect, so a whole password box is
        // masked even if parts of it are transparent.
        try
        {
            var rect = fe.TransformToAncestor(s.Root).TransformBounds(new Rect(0, 0, fe.ActualWidth, fe.ActualHeight));
            double kx = dpi.DpiScaleX, ky = dpi.DpiScaleY;
            return new Box((int)Math.Round(rect.X * kx + s.OffX), (int)Math.Round(rect.Y * ky + s.OffY),
                (int)Math.Round(rect.Width * kx), (int)Math.Round(rect.Height * ky));
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// The first matching arm wins. CheckBox derives from ToggleButton, which derives from
    /// ButtonBase, so the more specific arms must stay above the general ones. A non-editable
    /// ComboBox reports as a button.
    /// </summary>
    internal static string Role(FrameworkElement e) => e switch
    {
        PasswordBox or TextBoxBase => "input",
        ComboBox cb => cb.IsEditable ? "input" : "button",
        CheckBox => "checkbox",
        TabItem => "tab",
        ToggleButton => "toggle",
        ButtonBase => "button",
        MenuItem or ListBoxItem or TreeViewItem => "item",
        Menu or ContextMenu => "menu",
        ListBox or TreeView or DataGrid or ScrollViewer => "list",
        TextBlock or Label => "text",
        Image => "image",
        Window => "screen",
        _ => "other",
    };

    /// <summary>
    /// Label precedence is: the automation Name, then a per-type rule, then the first text inside
    /// the content. Password boxes and the content of text inputs are never read.
    /// </summary>
    internal static string? LabelOf(FrameworkElement e)
    {
        // never text, value, or password length
        if (e is PasswordBox)
            return null;
        // An explicit automation Name overrides every rule below.
        if (AutomationProperties.GetName(e) is { } an && !string.IsNullOrWhiteSpace(an))
            return an;
        switch (e)
        {
            // inputs: never their content, only the help text
            case TextBoxBase or ComboBox:
                // An editable input's own text is never used; only its automation HelpText is.
                return NullIfBlank(AutomationProperties.GetHelpText(e));
            case TextBlock tb:
                return NullIfBlank(tb.Text);
            // HeaderedContentControl is a ContentControl, so it must be matched first
            case HeaderedContentControl { Header: string h }:
                // A header that is not a string fails this pattern, so matching falls through to
                // the ContentControl case.
                return NullIfBlank(h);
            // String content or a TextBlock's text is returned directly, and blank text yields
            // null without a deeper scan.
            case ContentControl { Content: { } c }:
                switch (c)
                {
                    case string s:
                        return NullIfBlank(s);
                    case TextBlock tb:
                        return NullIfBlank(tb.Text);
                }
                // Any other content type falls through to the text scan below.
                break;
        }
        // unlabeled card/panel: first distinguishing text in the content
        if (e is ContentControl { Content: DependencyObject content } && FirstText(content, 3) is { } t)
            return t;
        return null;
    }

    /// Depth-limited scan for the first human text; skips input boxes
    private static string? FirstText(DependencyObject d, int depth)
    {
        // Walks only Panel.Children and Decorator.Child, which are logical children, so it does
        // not enter ContentControls or templates.
        if (d is TextBlock { Text: { Length: > 0 } s } && !string.IsNullOrWhiteSpace(s))
            return s;
        // With a depth of 3 starting at the content, TextBlocks up to three levels below it are
        // found. Text boxes and password boxes stop the scan so their content is never used as a
        // label.
        if (depth <= 0 || d is TextBoxBase or PasswordBox)
            return null;
        if (d is Panel p)
            foreach (var child in p.Children.Cast<object>().OfType<DependencyObject>())
                if (FirstText(child, depth - 1) is { } hit)
                    return hit;
        if (d is Decorator { Child: { } child2 })
            return FirstText(child2, depth - 1);
        return null;
    }

    /// <summary>
    /// Maps null, empty and whitespace-only strings to null.
    /// </summary>
    private static string? NullIfBlank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;

    /// <summary>
    /// The element's own ScrollViewer, or one inside an ItemsControl's template within four levels.
    /// The result is "v", "h" or "both" by scrollable extent, or null when nothing can scroll.
    /// </summary>
    private static string? Scroll(FrameworkElement e)
    {
        var sv = e as ScrollViewer
            ?? (e is ItemsControl ? FindDescendant<ScrollViewer>(e, 4) : null);
        if (sv is null)
            return null;
        var v = sv.ScrollableHeight > 0;
        var h = sv.ScrollableWidth > 0;
        return v && h ? "both" : v ? "v" : h ? "h" : null;
    }

    /// <summary>
    /// Climbs from the keyboard-focused element through Parent and returns the id of the nearest
    /// ancestor reported in this snapshot. Each level scans the whole element map.
    /// </summary>
    private string? FocusTag()
    {
        // No focused element, or focus outside the reported nodes, gives a null tag.
        if (Keyboard.FocusedElement is not DependencyObject d)
            return null;
        for (var cur = d; cur is not null; cur = Parent(cur))
            foreach (var (n, el) in _els)
                if (ReferenceEquals(el, cur))
                    return n.Id;
        return null;
    }

    /// <summary>
    /// Uses the visual parent where one exists and the logical parent otherwise, so upward walks
    /// continue past the top of a visual tree.
    /// </summary>
    private static DependencyObject? Parent(DependencyObject d) =>
        d is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d)
            : LogicalTreeHelper.GetParent(d);

    /// Nearest visual descendant of type T within depth levels below d (breadth first; d itself not counted)
    private static T? FindDescendant<T>(DependencyObject d, int depth) where T : DependencyObject
    {
        // Level 0 holds only d. The first pass tests d's children, so a depth of 4 checks levels 1
        // through 4.
        var level = new List<DependencyObject> { d };
        for (var i = 0; i < depth && level.Count > 0; i++)
        {
            var next = new List<DependencyObject>();
            // Non-visual entries are skipped because VisualTreeHelper cannot list their children.
            foreach (var p in level.Where(x => x is Visual or System.Windows.Media.Media3D.Visual3D))
                for (var c = 0; c < VisualTreeHelper.GetChildrenCount(p); c++)
                {
                    var child = VisualTreeHelper.GetChild(p, c);
                    if (child is T hit)
                        return hit;
                    next.Add(child);
                }
            level = next;
        }
        return null;
    }

    /// <summary>
    /// Runs synchronously and calls done exactly once with the verdict. A null verdict means
    /// success.
    /// </summary>
    public void Execute(NativeCmd cmd, UiNode target, Action<Verdict?> done)
    {
        Verdict? v;
        try
        {
            v = Run(cmd, target);
        }
        catch (ElementNotEnabledException)
        {
            // ElementNotEnabledException is the exception automation providers throw on disabled
            // elements.
            v = new Verdict("unsupported", "element");
        }
        catch (InvalidOperationException)
        {
            // A node whose element has left its tree causes TransformToAncestor and similar calls
            // to throw InvalidOperationException.
            v = new Verdict("stale_node", "node_detached");
        }
        done(v);
    }

    private Verdict? Run(NativeCmd cmd, UiNode? target)
    {
        FrameworkElement? el = null;
        Surface? surface = null;
        if (target != null)
        {
            // The node must come from the latest Collect. Nodes from an earlier snapshot miss
            // because the maps use reference equality.
            if (!_els.TryGetValue(target, out el) || !_refs.TryGetValue(target, out surface))
                return new Verdict("stale_node", "node_missing");
            // The element may have been hidden or disconnected since the snapshot was taken.
            if (!el.IsVisible || PresentationSource.FromVisual(el) is null)
                return new Verdict("stale_node", "node_detached");
        }
        // A null Insert types an empty string, and an unknown op is reported as unsupported.
        return cmd.Op switch
        {
            "tap" => Tap(cmd, el, surface),
            "longPress" => LongPress(cmd, el, surface),
            "swipe" => Swipe(cmd, el, surface),
            "scrollBy" => ScrollBy(cmd, el, surface),
            "text" => Text(el, cmd.Insert ?? ""),
            "key" => KeyPress(el, cmd),
            "nav" => Back(),
            _ => new Verdict("unsupported", "op"),
        };
    }

    /// Topmost surface containing a window-pixel point
    private (Surface S, Point P)? At(FramePoint pt)
    {
        // Converts a window-pixel point into the DIPs of the topmost surface containing it.
        var dpi = Dpi();
        var surfaces = Surfaces();
        // Searching from the end picks overlays before the main surface.
        for (var i = surfaces.Count - 1; i >= 0; i--)
        {
            var s = surfaces[i];
            // For example, the point (500, 300) on a surface with OffX = 200 at a scale of 1.25
            // gives x = 240 DIP.
            double x = (pt.X - s.OffX) / dpi.DpiScaleX, y = (pt.Y - s.OffY) / dpi.DpiScaleY;
            if (x >= 0 && y >= 0 && x < s.Root.ActualWidth && y < s.Root.ActualHeight)
                return (s, new Point(x, y));
        }
        return null;
    }

    /// <summary>
    /// Stops at the first visual hit, then climbs to the nearest UIElement, because the hit may be
    /// a non-UIElement visual.
    /// </summary>
    private static UIElement? HitAt(Surface s, Point p)
    {
        DependencyObject? hit = null;
        VisualTreeHelper.HitTest(s.Root, null,
            r => { hit = r.VisualHit; return HitTestResultBehavior.Stop; },
            new PointHitTestParameters(p));
        for (var d = hit; d is not null; d = Parent(d))
            if (d is UIElement u)
                return u;
        return null;
    }

    /// <summary>
    /// The element's centre in the surface root's DIPs, as HitAt expects.
    /// </summary>
    private static Point Center(Surface s, FrameworkElement el) => el
        .TransformToAncestor(s.Root)
        .Transform(new Point(el.ActualWidth / 2, el.ActualHeight / 2));

    /// Denied if the element or any ancestor carries the host's own UI id or a deny mark
    private Verdict? DeniedOnPath(DependencyObject? el)
    {
        // Checks the element and every ancestor reached through Parent. The id is passed through
        // PlatformHost.Sanitize before it goes into the verdict.
        for (var d = el; d is not null; d = Parent(d))
            if (d is UIElement && AutomationProperties.GetAutomationId(d) is { Length: > 0 } id
                && (RemoteTags.IsOwnUi(id) || _marks.DenyReason(id) is not null))
                return new Verdict("denied", "marker", PlatformHost.Sanitize(id));
        return null;
    }

    /// Resolves the actionable element and the surface it renders on
    private (UIElement? El, Surface? S, Verdict? V) Resolve(NativeCmd cmd, FrameworkElement? el, Surface? surface)
    {
        // With a point, the element hit at that point is the actual target. If a node is also
        // given, the hit must be that node or one of its descendants.
        if (cmd.Pt is { } panelPoint)
        {
            if (At(panelPoint) is not var (s, p))
                return (null, null, new Verdict("offscreen"));
            if (HitAt(s, p) is not { } target)
                return (null, null, new Verdict("stale_node", "node_missing"));
            if (el != null && !ReferenceEquals(target, el) && !el.IsAncestorOf(target))
                return (null, null, new Verdict("occluded"));
            return (target, s, DeniedOnPath(target));
        }
        // Without a point a node is required, and the node's centre is tested instead.
        if (el is null || surface is null)
            return (null, null, new Verdict("stale_node", "node_missing"));
        // If nothing is hit at the centre, the element is not treated as occluded.
        var center = Center(surface, el);
        // something else covers the element's center
        if (HitAt(surface, center) is { } hit && !ReferenceEquals(hit, el) && !el.IsAncestorOf(hit))
            return (null, null, new Verdict("occluded"));
        // Deny marks are checked last, on the element that would actually receive the action.
        return (el, surface, DeniedOnPath(el));
    }

    /// Activate through the control's own activation path — visual tree, focus and routed
    /// events stay consistent. A synthetic mouse click only for controls without one.
    private Verdict? Tap(NativeCmd cmd, FrameworkElement? el, Surface? surface)
    {
        // Any verdict from Resolve ends the tap before anything is activated.
        var (target, s, v) = Resolve(cmd, el, surface);
        if (v != null || target is null)
            return v;
        // Activation on the path from the hit element upwards: a clickable wrapper around the
        // hit target (TabItem -> TextBlock) activates itself
        for (DependencyObject? d = target; d is not null; d = Parent(d))
        {
            // The first element on the path with its own activation is used. A disabled button
            // returns its verdict instead of falling back to a mouse click.
            if (d is UIElement u && Activate(u) is { Ok: var ok } act)
                return ok ? null : act.V;
            // The climb stops at the surface root, so a tap never activates anything outside the
            // surface.
            if (ReferenceEquals(d, s?.Root))
                break;
        }
        // If nothing on the path has its own activation, a synthetic mouse down and up is raised
        // on the hit target itself.
        using var _ = Synthetic.Enter();
        MouseClick(target);
        return null;
    }

    /// <summary>
    /// Ok is false when activation was refused, and V then holds the reason.
    /// </summary>
    private readonly record struct Act(bool Ok, Verdict? V);

    /// The control's own activation, or null when it has none
    private Act? Activate(UIElement u)
    {
        // Buttons run their own click handling through OnClick and are refused when disabled.
        if (u is ButtonBase bb)
        {
            if (!bb.IsEnabled)
                return new Act(false, new Verdict("unsupported", "element"));
            using var _ = Synthetic.Enter();
            if (ButtonOnClick != null)
                ButtonOnClick.Invoke(bb, null);
            else
                bb.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, bb));
            return new Act(true, null);
        }
        // TextBox and editable ComboBox: activation only gives them focus
        if (u is TextBoxBase or PasswordBox or ComboBox { IsEditable: true })
        {
            if (!u.IsEnabled)
                return new Act(false, new Verdict("unsupported", "element"));
            using var _ = Synthetic.Enter();
            u.Focus();
            return new Act(true, null);
        }
        // Other elements are handled through their automation peer. The first of Invoke,
        // SelectionItem, Toggle and ExpandCollapse that the peer supports is used. A non-editable
        // ComboBox, for example, is expanded or collapsed.
        if (UIElementAutomationPeer.CreatePeerForElement(u) is not { } peer)
            return null;
        using var synth = Synthetic.Enter();
        if (peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider inv)
        {
            inv.Invoke();
            return new Act(true, null);
        }
        if (peer.GetPattern(PatternInterface.SelectionItem) is ISelectionItemProvider sel)
        {
            sel.Select();
            return new Act(true, null);
        }
        if (peer.GetPattern(PatternInterface.Toggle) is IToggleProvider tog)
        {
            tog.Toggle();
            return new Act(true, null);
        }
        if (peer.GetPattern(PatternInterface.ExpandCollapse) is IExpandCollapseProvider ec)
        {
            // Only Collapsed expands. Every other state collapses.
            if (ec.ExpandCollapseState == ExpandCollapseState.Collapsed)
                ec.Expand();
            else
                ec.Collapse();
            return new Act(true, null);
        }
        return null;
    }

    /// <summary>
    /// Raises preview and bubbling events directly on the element, without hit testing. The up
    /// event's timestamp is 60 ms after the down event's, but both are raised at once.
    /// </summary>
    private static void MouseClick(UIElement el)
    {
        int at = Environment.TickCount;
        static void Raise(UIElement e, RoutedEvent preview, RoutedEvent bubble, int at)
        {
            var p = new MouseButtonEventArgs(Mouse.PrimaryDevice, at, MouseButton.Left) { RoutedEvent = preview, Source = e };
            e.RaiseEvent(p);
            // Preview handled must stop, otherwise the bubble arrives a second time.
            if (p.Handled)
                return;
            e.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, at, MouseButton.Left)
                { RoutedEvent = bubble, Source = e });
        }
        // Down must come before up so that handlers that pair press with release see a complete
        // click.
        Raise(el, Mouse.PreviewMouseDownEvent, Mouse.MouseDownEvent, at);
        Raise(el, Mouse.PreviewMouseUpEvent, Mouse.MouseUpEvent, at + 60);
    }

    /// Opens the nearest context menu on the path from the target upwards
    private Verdict? LongPress(NativeCmd cmd, FrameworkElement? el, Surface? surface)
    {
        // Resolve applies the same point, occlusion and deny rules as Tap.
        var (target, s, v) = Resolve(cmd, el, surface);
        if (v != null || target is null)
            return v;
        // Opens the ContextMenu of the nearest FrameworkElement up to the surface root, placed
        // against that element.
        for (DependencyObject? d = target; d != null; d = Parent(d))
        {
            if (d is FrameworkElement { ContextMenu: { } menu } fe)
            {
                using var _ = Synthetic.Enter();
                menu.PlacementTarget = fe;
                menu.IsOpen = true;
                return null;
            }
            if (ReferenceEquals(d, s?.Root))
                break;
        }
        // No context menu on the path means the long press is unsupported.
        return new Verdict("unsupported", "element");
    }

    /// <summary>
    /// The swipe delta is start minus end, so content follows the finger. Dragging from y = 400 to
    /// y = 300 gives dy = +100, which scrolls down.
    /// </summary>
    private Verdict? Swipe(NativeCmd cmd, FrameworkElement? el, Surface? surface)
    {
        // A swipe without an end point is invalid.
        if (cmd.To is not { } to)
            return new Verdict("invalid");
        // Without a point, the swipe starts at the node's centre converted to window pixels.
        var from = cmd.Pt ?? (el is null || surface is null ? null : ToWindow(surface, Center(surface, el)));
        return from is { } f
            ? ScrollAt(cmd with { Pt = f }, el, surface, f.X - to.X, f.Y - to.Y)
            : new Verdict("stale_node", "node_missing");
    }

    /// <summary>
    /// The inverse of the conversion in At: surface DIPs back to window pixels.
    /// </summary>
    private FramePoint ToWindow(Surface s, Point dip)
    {
        var dpi = Dpi();
        return new FramePoint(dip.X * dpi.DpiScaleX + s.OffX, dip.Y * dpi.DpiScaleY + s.OffY);
    }

    /// <summary>
    /// Dx and Dy are taken in window pixels.
    /// </summary>
    private Verdict? ScrollBy(NativeCmd cmd, FrameworkElement? el, Surface? surface) =>
        ScrollAt(cmd, el, surface, cmd.Dx, cmd.Dy);

    /// Under the point's own surface: a popup or modal window must never be scrolled through
    private Verdict? ScrollAt(NativeCmd cmd, FrameworkElement? el, Surface? surface, double dxPx, double dyPx)
    {
        ScrollViewer? sv = null;
        // The walk starts at the hit element when a point is given, otherwise at the node.
        DependencyObject start = el!;
        if (cmd.Pt is { } panelPoint && At(panelPoint) is var (s, p))
            start = HitAt(s, p) ?? start;
        // Picks the nearest ancestor ScrollViewer that can actually scroll in at least one
        // direction.
        for (var d = start; d is not null && sv is null; d = Parent(d))
            if (d is ScrollViewer s2 && (s2.ScrollableHeight > 0 || s2.ScrollableWidth > 0))
                sv = s2;
        // No scroll parent on the path: the node itself may still contain the viewer
        sv ??= el is null ? null : FindDescendant<ScrollViewer>(el, 6);
        if (sv is null)
            return new Verdict("unsupported", "element");
        var dpi = Dpi();
        // Window pixels to device-independent units; with content scrolling the offsets are
        // in the viewer's own units, so the delta is scaled by viewport over actual size
        var dx = dxPx / dpi.DpiScaleX;
        var dy = dyPx / dpi.DpiScaleY;
        if (sv.CanContentScroll)
        {
            if (sv.ViewportHeight > 0 && sv.ActualHeight > 0)
                dy /= sv.ActualHeight / sv.ViewportHeight;
            if (sv.ViewportWidth > 0 && sv.ActualWidth > 0)
                dx /= sv.ActualWidth / sv.ViewportWidth;
        }
        using var _ = Synthetic.Enter();
        // Offsets are clamped to [0, ScrollableHeight] and [0, ScrollableWidth], so overshooting
        // stops at the edge.
        if (dy != 0)
            sv.ScrollToVerticalOffset(Math.Clamp(sv.VerticalOffset + dy, 0, sv.ScrollableHeight));
        if (dx != 0)
            sv.ScrollToHorizontalOffset(Math.Clamp(sv.HorizontalOffset + dx, 0, sv.ScrollableWidth));
        return null;
    }

    /// The element with keyboard focus, but only if it sits on one of this window's surfaces
    private UIElement? Focused()
    {
        // Focus in another window's HwndSource is ignored. The check compares the focused
        // element's source with each surface root's source.
        if (Keyboard.FocusedElement is not UIElement focused)
            return null;
        var src = PresentationSource.FromVisual(focused) as HwndSource;
        return src is not null && Surfaces().Any(s => PresentationSource.FromVisual(s.Root) == src)
            ? focused
            : null;
    }

    /// Text goes straight into a text box; elsewhere it is raised as routed text input
    private Verdict? Text(FrameworkElement? el, string insert)
    {
        // A password box, either focused or targeted, refuses text outright.
        var focused = Focused();
        if (focused is PasswordBox || el is PasswordBox)
            return new Verdict("denied", "account");
        // The node is used if it is a TextBox. Otherwise the focused TextBox is used when there is
        // no node, or when the node is that box or one of its ancestors.
        var tb = el as TextBox;
        if (tb is null && focused is TextBox f && (el is null || ReferenceEquals(el, f) || el.IsAncestorOf(f)))
            tb = f;
        if (tb is not null)
        {
            if (DeniedOnPath(tb) is { } deniedBox)
                return deniedBox;
            // Disabled and read-only boxes are rejected before any change is made.
            if (!tb.IsEnabled || tb.IsReadOnly)
                return new Verdict("unsupported", "element");
            using var _ = Synthetic.Enter();
            if (!tb.IsKeyboardFocused)
                tb.Focus();
            // The insertion replaces the current selection at its start.
            var at = tb.SelectionStart;
            // MaxLength constrains inserted text, not existing content: a fill
            // into a field that already holds something must land, clipped.
            var room = tb.MaxLength > 0 ? tb.MaxLength - (tb.Text.Length - tb.SelectionLength) : int.MaxValue;
            var txt = room <= 0 ? "" : insert.Length > room ? insert[..room] : insert;
            tb.SelectedText = txt;
            // Puts the caret right after the inserted text.
            tb.Select(at + txt.Length, 0);
            return null;
        }
        // If there is no text box, the text is routed to the focused element, or else to the node.
        if ((focused ?? el) is not { } into)
            return new Verdict("no_focus");
        // Routed text checks deny marks on its path first, as text into a TextBox does above.
        if (DeniedOnPath(into) is { } denied)
            return denied;
        using var syn = Synthetic.Enter();
        // Preview first; the bubbling event only if the preview was not handled
        var comp = new TextComposition(InputManager.Current, into, insert);
        var p = new TextCompositionEventArgs(Keyboard.PrimaryDevice, comp)
            { RoutedEvent = TextCompositionManager.PreviewTextInputEvent, Source = into };
        into.RaiseEvent(p);
        if (!p.Handled)
            into.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice, comp)
                { RoutedEvent = TextCompositionManager.TextInputEvent, Source = into });
        return null;
    }

    private Verdict? KeyPress(FrameworkElement? el, NativeCmd cmd)
    {
        // A missing key is treated as empty, which is neither listed nor a single character, so it
        // is unsupported.
        var key = cmd.Key ?? "";
        if (!Keys.TryGetValue(key, out var wk))
        {
            // a single character or surrogate pair is typed as text
            if (key.Length == 1 || key.Length == 2 && char.IsSurrogatePair(key[0], key[1]))
                return Text(el, key);
            return new Verdict("unsupported", "element");
        }
        // The key goes to the focused element, then to the node, then to the main root.
        var target = (Focused() ?? (UIElement?)el) ?? MainRoot();
        if (target is null)
            return new Verdict("no_focus");
        // Only Escape and Tab may reach a password box.
        if (target is PasswordBox && wk is not (System.Windows.Input.Key.Escape or System.Windows.Input.Key.Tab))
            return new Verdict("denied", "account");
        // Escape and Tab are not checked against deny marks. Every other key is.
        if (wk is not System.Windows.Input.Key.Escape and not System.Windows.Input.Key.Tab
            && DeniedOnPath(target) is { } denied)
            return denied;
        using var _ = Synthetic.Enter();
        // Built-in handling applies only when no handler took the key-down.
        if (!RaiseKey(target, wk))
        {
            // Unhandled: Tab and arrows move focus, Backspace/Delete edit a text box
            FocusNavigationDirection? nav = wk switch
            {
                System.Windows.Input.Key.Tab => ((cmd.Mods & 1) != 0 ? FocusNavigationDirection.Previous
                    : FocusNavigationDirection.Next),
                System.Windows.Input.Key.Up => FocusNavigationDirection.Up,
                System.Windows.Input.Key.Down => FocusNavigationDirection.Down,
                System.Windows.Input.Key.Left => FocusNavigationDirection.Left,
                System.Windows.Input.Key.Right => FocusNavigationDirection.Right,
                _ => null,
            };
            if (nav is { } dir)
                target.MoveFocus(new TraversalRequest(dir));
            else if (target is TextBox { IsReadOnly: false } box
                     && wk is System.Windows.Input.Key.Back or System.Windows.Input.Key.Delete)
                EditDelete(box, wk);
        }
        return null;
    }

    /// Routed key dispatch into the element, preview before bubble and down before up;
    /// true if the key-down was handled
    private static bool RaiseKey(UIElement into, System.Windows.Input.Key key)
    {
        // Without a PresentationSource no KeyEventArgs can be built, so the key counts as
        // unhandled.
        if (PresentationSource.FromVisual(into) is not { } source)
            return false;
        var t = Environment.TickCount;
        var down = new KeyEventArgs(Keyboard.PrimaryDevice, source, t, key)
            { RoutedEvent = Keyboard.PreviewKeyDownEvent, Source = into };
        into.RaiseEvent(down);
        var handled = down.Handled;
        if (!handled)
        {
            var bubble = new KeyEventArgs(Keyboard.PrimaryDevice, source, t, key)
                { RoutedEvent = Keyboard.KeyDownEvent, Source = into };
            into.RaiseEvent(bubble);
            handled = bubble.Handled;
        }
        // The key-up events are always raised, even when key-down was handled. Their timestamp is
        // 50 ms later.
        var up = new KeyEventArgs(Keyboard.PrimaryDevice, source, t + 50, key)
            { RoutedEvent = Keyboard.PreviewKeyUpEvent, Source = into };
        into.RaiseEvent(up);
        if (!up.Handled)
            into.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, t + 50, key)
                { RoutedEvent = Keyboard.KeyUpEvent, Source = into });
        // Only whether key-down was handled is reported; key-up handling is ignored.
        return handled;
    }

    /// <summary>
    /// A selection is deleted first. Otherwise Backspace removes the character before the caret and
    /// Delete the one after it. For example, "abc" with the caret at 2 becomes "ac" with the caret
    /// at 1 on Backspace. Nothing happens at the text boundaries.
    /// </summary>
    private static void EditDelete(TextBox tb, System.Windows.Input.Key key)
    {
        var at = tb.SelectionStart;
        if (tb.SelectionLength > 0)
        {
            tb.SelectedText = "";
            return;
        }
        if (key == System.Windows.Input.Key.Back && at > 0)
        {
            tb.Text = tb.Text.Remove(at - 1, 1);
            tb.Select(at - 1, 0);
        }
        else if (key == System.Windows.Input.Key.Delete && at < tb.Text.Length)
        {
            tb.Text = tb.Text.Remove(at, 1);
            tb.Select(at, 0);
        }
    }

    /// <summary>
    /// A host Back callback that returns true ends here. False or no callback falls back to Escape,
    /// and a throwing callback yields unsupported.
    /// </summary>
    private Verdict? Back()
    {
        using var _ = Synthetic.Enter();
        try
        {
            if (_opt.Back?.Invoke() == true)
                return null;
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return new Verdict("unsupported", "element");
        }
        // Otherwise Escape on the focused element or the main root
        if ((Focused() ?? (UIElement?)MainRoot()) is not { } target)
            return new Verdict("no_focus");
        // Whether Escape was handled is not checked, so nav always succeeds once a target exists.
        RaiseKey(target, System.Windows.Input.Key.Escape);
        return null;
    }

    /// Turns window events into host signals
    private sealed class Watcher : IDisposable
    {
        /// <summary>
        /// Each watcher runs on the window's dispatcher and reports only through the signals it was
        /// given.
        /// </summary>
        private readonly WpfWindowHost _h;
        private readonly IHostSignals _s;
        private readonly System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// _dirty is set by layout and consumed on each tick. _hidden is the last hidden state
        /// reported. _done makes Dispose run only once.
        /// </summary>
        private bool _dirty, _hidden, _done;
        /// <summary>
        /// TickCount64 value of the next allowed blank probe. It starts at 0, so the first tick
        /// after the window turns blank probes at once.
        /// </summary>
        private long _probeAt;

        public Watcher(WpfWindowHost h, IHostSignals s)
        {
            _h = h;
            _s = s;
            // The initial state is recorded without a signal, so only later changes are reported.
            _hidden = h.IsHidden();
            // Background priority on the window's dispatcher. The timer keeps ticking every 100 ms
            // until Dispose.
            _timer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Background, h._window.Dispatcher)
                { Interval = TimeSpan.FromMilliseconds(DirtyCoalesceMs) };
            _timer.Tick += OnTick;
            _timer.Start();
            var window = h._window;
            window.LayoutUpdated += OnLayout;
            window.StateChanged += OnState;
            window.IsVisibleChanged += OnVisible;
            window.PreviewMouseDown += OnInput;
            window.PreviewMouseWheel += OnInput;
            window.PreviewKeyDown += OnInput;
            window.PreviewTextInput += OnInput;
            window.PreviewTouchDown += OnInput;
            window.PreviewStylusDown += OnInput;
            // SystemEvents.SessionSwitch is a static event, so it keeps this watcher reachable
            // until Dispose removes the handler.
            Microsoft.Win32.SystemEvents.SessionSwitch += OnSession;
        }

        private void OnLayout(object? sender, EventArgs e) => _dirty = true;

        /// <summary>
        /// Each tick probes for returned output, re-evaluates hidden state, and then emits at most
        /// one Dirty.
        /// </summary>
        private void OnTick(object? sender, EventArgs e)
        {
            // While blank, re-check the rendered output at most once per BlankProbeMs
            if (_h._blank && Environment.TickCount64 >= _probeAt)
            {
                _probeAt = Environment.TickCount64 + BlankProbeMs;
                if (_h.OutputBack())
                    _h._blank = false;
            }
            // Checked on every tick because blank changes raise no window event.
            HiddenCheck();
            if (!_dirty)
                return;
            _dirty = false;
            _s.Dirty();
        }

        private void OnState(object? sender, EventArgs e) => HiddenCheck();
        private void OnVisible(object? sender, DependencyPropertyChangedEventArgs e) => HiddenCheck();

        /// <summary>
        /// Signals Hidden only when the state actually changes.
        /// </summary>
        private void HiddenCheck()
        {
            var h = _h.IsHidden();
            if (h == _hidden)
                return;
            _hidden = h;
            _s.Hidden(h);
        }

        /// Any routed input is user activity — except the agent's own delivery
        private void OnInput(object? sender, RoutedEventArgs e)
        {
            // Input raised inside a Synthetic.Enter scope is the agent's own delivery and is not
            // reported.
            if (!_h.Synthetic.IsActive)
                _s.ClientInput();
        }

        private void OnSession(object? sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // Disconnect and lock set the flag, connect and unlock clear it, and every other
            // reason is ignored.
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect
                    or Microsoft.Win32.SessionSwitchReason.RemoteDisconnect
                    or Microsoft.Win32.SessionSwitchReason.SessionLock:
                    _h._sessionLocked = true;
                    break;
                case Microsoft.Win32.SessionSwitchReason.ConsoleConnect
                    or Microsoft.Win32.SessionSwitchReason.RemoteConnect
                    or Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    _h._sessionLocked = false;
                    break;
                default:
                    return;
            }
            // SessionSwitch may be raised off the UI thread, so the hidden check is queued onto
            // the window's dispatcher.
            _h._window.Dispatcher.BeginInvoke(new Action(HiddenCheck));
        }

        /// <summary>
        /// Stops the timer and removes every handler that the constructor added. Later calls do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_done)
                return;
            _done = true;
            _timer.Stop();
            var window = _h._window;
            window.LayoutUpdated -= OnLayout;
            window.StateChanged -= OnState;
            window.IsVisibleChanged -= OnVisible;
            window.PreviewMouseDown -= OnInput;
            window.PreviewMouseWheel -= OnInput;
            window.PreviewKeyDown -= OnInput;
            window.PreviewTextInput -= OnInput;
            window.PreviewTouchDown -= OnInput;
            window.PreviewStylusDown -= OnInput;
            Microsoft.Win32.SystemEvents.SessionSwitch -= OnSession;
        }
    }
}
