/*
 * Result wrappers: a Success flag and the raw Json text, plus a typed Result in GenericResult<T>.
 */
namespace FennoRia.Application.Utils;

public class GenericSimpleResult
{
    public bool Success { get; set; }
    public string? Json { get; set; }
}

public class GenericResult<T> : GenericSimpleResult
{
    public T Result { get; set; } = default!;
}
