// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// The program's files name these namespaces in using directives but use nothing from them. A
// namespace only exists for the compiler when it holds a type, so each gets one empty marker.

namespace ORDERMAN.OmanDRV.Definition { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Special.Interop { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.HermesManager { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Audio { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.DataItems { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Devices { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Forms.EventArguments { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Input { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Media { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Messages.FidoMessages { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.Pos { internal static class NamespaceMarker { } }
namespace ORDERMAN.OmanDRV.Hermes.TransponderReader.Status { internal static class NamespaceMarker { } }
