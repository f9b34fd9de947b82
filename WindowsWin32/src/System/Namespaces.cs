// Api.cs imports these namespaces; none of their types is used by the code, so they are declared empty.
namespace Windows.Win32.System.Memory { }
namespace Windows.Win32.System.OleAutomation { }
namespace Windows.Win32.System.SystemInformation { }
namespace Windows.Win32.System.SystemServices { }
