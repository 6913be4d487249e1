// Namespaces that MainForm's usings name and nothing else fills.
namespace PrideVia.Solneren.Notes { }
namespace PrideVia.Printer { }
