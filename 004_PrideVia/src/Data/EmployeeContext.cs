namespace PrideVia.Data;

/// <summary>
/// Employee identification for the current session. Always optional: a deployment that does not
/// know employee ids simply never sets it and the transaction log stores null.
/// </summary>
public sealed class EmployeeContext : IEmployeeContext
{
    /// <summary>
    /// Set writes both fields under one lock. Each getter locks on its own, so reading Id and then
    /// Name can straddle a Set and pair values from two calls.
    /// </summary>
    private readonly object _lock = new();

    private string? _id;
    private string? _name;

    public string? Id { get { lock (_lock) return _id; } }
    public string? Name { get { lock (_lock) return _name; } }

    public void Set(string? id, string? name)
    {
        lock (_lock)
        {
            // Whitespace-only becomes null and the rest is trimmed, e.g. " 42 " stores "42".
            _id = string.IsNullOrWhiteSpace(id) ? null : id.Trim();
            _name = string.IsNullOrWhiteSpace(name) ? null : name.Trim();
        }
    }
}
