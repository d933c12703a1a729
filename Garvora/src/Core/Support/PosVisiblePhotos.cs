namespace Garvora.Core.Support;

/// <summary>
/// Замер «видимые фото показаны» для одного экрана: регистрирует видимые изображения, отмечает показанные
/// и ушедшие из вида; готово, когда после закрытия регистрации ничего не ждёт.
/// </summary>
public sealed class PosVisiblePhotos
{
    private readonly Dictionary<int, Func<bool>> _pending = new();
    private int _next, _immediate, _shown, _left, _pruned;
    private bool _closed;

    /// <summary>Фото показано сразу, без ожидания (из памяти).</summary>
    public void Immediate() => _immediate++;

    /// <summary>Новое ожидаемое фото; <paramref name="inWindow"/> — ещё ли оно в видимой области. -1 после закрытия.</summary>
    public int Register(Func<bool> inWindow)
    {
        if (_closed) return -1;
        _pending[_next] = inWindow;
        return _next++;
    }

    /// <summary>Фото показано; true — замер готов.</summary>
    public bool Shown(int token)
    {
        if (_pending.Remove(token)) _shown++;
        return Ready;
    }

    /// <summary>Фото ушло из вида, не показавшись; true — замер готов.</summary>
    public bool Left(int token)
    {
        if (_pending.Remove(token)) _left++;
        return Ready;
    }

    /// <summary>Регистрация закрыта; true — ждать нечего.</summary>
    public bool Close()
    {
        _closed = true;
        return Ready;
    }

    /// <summary>Убирает ожидаемые фото вне видимой области; true — ждать больше нечего.</summary>
    public bool Prune()
    {
        foreach (var (token, inWindow) in _pending.ToList())
        {
            if (inWindow()) continue;
            _pending.Remove(token);
            _pruned++;
        }
        return Ready;
    }

    private bool Ready => _closed && _pending.Count == 0;

    /// <summary>Строка для журнала.</summary>
    public string Format() =>
        $"immediate={_immediate} shown={_shown} left={_left} pruned={_pruned} pending={_pending.Count}";
}
