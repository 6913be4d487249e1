// Namespaces the driver files import that hold nothing of their own.
namespace Bravanor.Commons.Context { }
namespace Bravanor.TPAs.Exceptions { }
