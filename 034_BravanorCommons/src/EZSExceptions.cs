namespace Bravanor.Commons;

/// <summary>
/// Base of the suite's own exceptions; the host maps each kind to an HTTP status.
/// </summary>
public class EZSException : Exception
{
    /// <summary>
    /// Without a message, the runtime's default exception text is used.
    /// </summary>
    public EZSException() { }
    public EZSException(string message) : base(message) { }
}

/// <summary>
/// The three TPA exceptions carry fixed messages, so callers tell them apart only by type.
/// </summary>
public class EZSTPAModelException : EZSException
{
    public EZSTPAModelException() : base("TPA model not supported") { }
}

public class EZSTPAModelNotAllowedException : EZSException
{
    public EZSTPAModelNotAllowedException() : base("TPA model not allowed") { }
}

public class EZSTPAConnectionException : EZSException
{
    public EZSTPAConnectionException() : base("TPA connection failed") { }
}

/// <summary>
/// The remaining kinds take their message from the caller.
/// </summary>
public class EZSHardwareNotFoundException(string message) : EZSException(message);

public class EZSPrinterException(string message) : EZSException(message);

public class EZSInvalidMediaTypeException(string message) : EZSException(message);

public class EZSPlataformNotSupported(string message) : EZSException(message);

public class EZSInvalidSerialException(string message) : EZSException(message);

public class EZSLockAppException(string message) : EZSException(message);

public class EZSInvalidUserPasswordException(string message) : EZSException(message);

public class EZSInvalidAddressException(string message) : EZSException(message);
