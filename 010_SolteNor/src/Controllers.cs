// The parsers import this namespace; it holds nothing of its own.
namespace SolteNor.Controllers { }
