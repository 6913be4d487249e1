// Namespaces the SDK's files import that hold nothing of their own.
namespace lorderio.mpos.framework.util { }
namespace lorderio.mpos.framework.services.communication.http { }
namespace lorderio.mpos.framework.services.communication.provider { }
namespace lorderio.mpos.sdk.services.storage { }
namespace CliTestConsole.lorderio.mpos.framework.helpers { }
