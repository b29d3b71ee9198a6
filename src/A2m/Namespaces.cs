// Namespaces of the client library that callers import but whose types live elsewhere.
namespace A2m.Common.CDN { }
namespace A2m.Common.ContainerData { }
namespace A2m.Analytics { }
namespace A2m.Cutscene { }
namespace A2m.Monkey { }
namespace A2m.Server.Markets { }
namespace A2m.Tunnel { }
namespace A2mCore { }
namespace A2s { }
namespace A2m.GameDefines { }
namespace A2m.Server.MsgData { }
namespace A2m.Smartfox { }
namespace A2m.Statistics { }
namespace A2m.Tools { }
namespace A2m.UI { }
namespace A2m.WorldComponents { }
