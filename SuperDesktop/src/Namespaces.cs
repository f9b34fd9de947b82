// The program imports these namespaces of its own without using a type from them;
// each holds an internal marker so that its using line resolves.
namespace SuperDesktop.Properties { internal static class NamespaceMarker { } }
namespace SuperDesktop.Base { internal static class NamespaceMarker { } }
namespace SuperDesktop.Utils { internal static class NamespaceMarker { } }
namespace SuperDesktop.UI { internal static class NamespaceMarker { } }
namespace SuperDesktop.View.Windows.Account { internal static class NamespaceMarker { } }
namespace SuperDesktop.Resources { internal static class NamespaceMarker { } }
namespace SuperDesktop.ViewModels.PartModels { internal static class NamespaceMarker { } }
namespace SuperDesktop.Views.Screens { internal static class NamespaceMarker { } }
namespace SuperDesktop.Interfaces { internal static class NamespaceMarker { } }
namespace SuperDesktop.Components.Base { internal static class NamespaceMarker { } }
namespace SuperDesktop.Contracts { internal static class NamespaceMarker { } }
namespace SuperDesktop.Controls { internal static class NamespaceMarker { } }
namespace SuperDesktop.NetpowerTools { internal static class NamespaceMarker { } }
namespace FakeUser.Services { internal static class NamespaceMarker { } }
namespace SuperDesktop.PInvoke { internal static class NamespaceMarker { } }
