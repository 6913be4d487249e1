// Namespaces that usings name and nothing else fills.
namespace PrideVia.Config { }
namespace PrideVia.Messages { }
namespace PrideVia.BackOffice { }
namespace PrideVia.Core.Contracts { }
namespace PrideVia.Solneren.JalbeNo { }
