namespace PrideVia.Data;

/// <summary>
/// Current employee, recorded with every transaction audit row as the "who".
/// </summary>
public interface IEmployeeContext
{
    string Id { get; }
    string Name { get; }

    void Set(string id, string name);
}

/// <summary>Hand-over outcomes stored with transaction records.</summary>
public static class HandOverStates
{
    /// <summary>
    /// These exact strings are stored in hand_over, so renaming one leaves existing rows holding
    /// the old value.
    /// </summary>
    public const string Done = "Done";

    public const string Abandoned = "Abandoned";

    public const string Failed = "Failed";

    public const string Empty = "Empty";
}
