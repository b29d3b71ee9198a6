// Stand-in for the third-party multiplayer client API: the SmartFox, SmartFox.Entities and
// SmartFox.Requests namespaces that src/ names in using directives (nothing of them is called).
namespace SmartFox { internal static class Namespace { } }
namespace SmartFox.Entities { internal static class Namespace { } }
namespace SmartFox.Requests { internal static class Namespace { } }
