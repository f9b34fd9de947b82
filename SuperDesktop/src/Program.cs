/*
 * Entry point that hands start-up to SingleInstanceApp and routes both its Startup and
 * StartupNextInstance events into the single App held in CurrentApp, passing the command line plus
 * true for the first start and false for later ones.
 */
using Microsoft.VisualBasic.ApplicationServices;
using Netpower.AppBase;
using Netpower.Common.NetpowerDev;
using Netpower.Models;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace SuperDesktop
{
    static class Program
    {
        public static App CurrentApp { get; } = new App();

        /// <summary>
        /// 应用程序的主入口点。
        /// 进程内未捕获的异常
        /// </summary>
        [STAThread]
        [HandleProcessCorruptedStateExceptions]

        private static void Main(string[] args)
        {
            SingleInstanceApp.Instance.Startup += (sender, e) => CurrentApp.RunApp(e.CommandLine.ToArray(), true);
            SingleInstanceApp.Instance.StartupNextInstance += (sender, e) => CurrentApp.RunApp(e.CommandLine.ToArray(), false);
            SingleInstanceApp.Instance.Run(args);
        }
    }
}
