// Eighty calls name the logger as NetpowerDev.Logger beside `using Netpower.Common;`, which imports
// types only; this alias lets that short form reach the Netpower.Common.NetpowerDev namespace.
global using NetpowerDev = Netpower.Common.NetpowerDev;
