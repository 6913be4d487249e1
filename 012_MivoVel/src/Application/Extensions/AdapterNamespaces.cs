// The print route imports this namespace; it holds nothing of its own.
namespace Bravanor.Adapters.Service { }
