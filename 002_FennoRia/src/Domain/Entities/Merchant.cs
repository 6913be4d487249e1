namespace FennoRia.Domain.Entities;

// The marketplace's merchant, status, interruption, event and token messages (the names are its JSON names).
public class merchant
{
    public string id { get; set; } = null!;
    public string? name { get; set; }
}

public class MerchantStatus
{
    public string? state { get; set; }
    public StatusReopenable? reopenable { get; set; }
    public StatusMessage? message { get; set; }
    public List<StatusValidation>? validations { get; set; }
}

public class StatusReopenable
{
    public bool reopenable { get; set; }
}

public class StatusMessage
{
    public string? title { get; set; }
    public string? subtitle { get; set; }
    public string? description { get; set; }
}

public class StatusValidation
{
    public string? state { get; set; }
    public StatusMessage? message { get; set; }
}

public class MerchantIdStates
{
    public string id { get; set; } = null!;
    public MerchantStatus state { get; set; } = null!;
}

public class Interruption
{
    public string? id { get; set; }
    public string? description { get; set; }
    public string? start { get; set; }
    public string? end { get; set; }
}

/// <summary>
/// An interruption the POS asks for (Lojaifood.NewInterruption): "INSERT" adds it, any other action removes the one
/// with this id.
/// </summary>
public class InterruptionData : Interruption
{
    public string? action { get; set; }
}

public class poolingEvent
{
    public string id { get; set; } = null!;
    public string orderId { get; set; } = null!;
    public string fullCode { get; set; } = null!;
}

public class EventAcknowledgment(string id)
{
    public string id { get; set; } = id;
}

public class Token
{
    public string accessToken { get; set; } = null!;
}

public class error_return
{
    public error_message error { get; set; } = null!;
}

public class error_message
{
    public string message { get; set; } = null!;
}
