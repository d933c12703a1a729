namespace Garvora.Core.Support;

/// <summary>Почему списание сейчас недоступно.</summary>
public enum PosWriteoffBlock
{
    Empty,
    OpenOrder,
    OrderSelected,
}
