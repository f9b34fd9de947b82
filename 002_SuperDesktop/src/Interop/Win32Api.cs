// Win32Api: App.2.xaml.cs imports this namespace (`using Win32Api;`) but uses no type from it;
// its Win32 calls go through SuperDesktop.Interop. The namespace is declared so the import resolves.
namespace Win32Api
{
}
