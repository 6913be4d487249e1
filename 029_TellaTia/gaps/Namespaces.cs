// A namespace of the SDK that TelsaRel imports and that holds nothing it uses.
namespace lorderio.mpos.framework.services.@base { }
