// The program imports these namespaces of the maker's library without using a type from them;
// each holds an internal marker so that its using line resolves.
namespace Netpower.AppBase.Qh360Stimulate { internal static class Marker { } }
namespace Netpower.AppBase.AdFramework { internal static class Marker { } }
namespace Netpower.AppBase.Payment { internal static class Marker { } }
namespace Netpower.AppBase.Microsoft { internal static class Marker { } }
namespace Netpower.AppBase.Common { internal static class Marker { } }
namespace Netpower.AppBase.v2 { internal static class Marker { } }
namespace Netpower.AppBase.FakeUser { internal static class Marker { } }
namespace Netpower.AppBase.Account.ViewModels { internal static class Marker { } }
namespace Netpower.AppBase.Data.Models { internal static class Marker { } }
namespace Netpower.AppBase.Models.Api { internal static class Marker { } }
namespace Netpower.AppBase.Models.CastScreen { internal static class Marker { } }
namespace Netpower.Analysis.Windows { internal static class Marker { } }
namespace Netpower.Common.WinApi { internal static class Marker { } }
namespace Netpower.Common.Win32 { internal static class Marker { } }
namespace Netpower.Common.Helper { internal static class Marker { } }
namespace Netpower.Common.Caches { internal static class Marker { } }
namespace Netpower.Common.AppLike { internal static class Marker { } }
namespace Netpower.Common.NetpowerDev.Extensions { internal static class Marker { } }
namespace Netpower.UI.Views { internal static class Marker { } }
namespace Netpower.UI.Views.Messages { internal static class Marker { } }
namespace Netpower.UI.Extensions { internal static class Marker { } }
namespace Netpower.UI.Controls.Data { internal static class Marker { } }
namespace Netpower.UI.WPF.Controls { internal static class Marker { } }
namespace Netpower.Helpers { internal static class Marker { } }
