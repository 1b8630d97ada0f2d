// Namespaces the library's files import without using any of their types.
namespace Crestron.SimplSharp.Net.Http { }
namespace Crestron.SimplSharpPro { }
namespace Crestron.SimplSharp.Ssh.Common { }
namespace Org.Mentalis.Security.Certificates { }

namespace Crestron.SimplSharp.Net
{
    /// <summary>What server bindings bind to.</summary>
    internal class Listener { }
}
