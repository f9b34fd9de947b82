/*
 * Routes thumbnail download actions into one shared SimpleTaskPool, constructed with 6, so all
 * preview downloads share a single queue; Clear empties that pool.
 */
using SuperDesktop.Components.Base;
using Netpower.AppBase;
using Netpower.UI.Controls.Data;



using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.Models;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 壁纸预览缩略图辅助类
    /// </summary>
    public static class PreviewImageHelper
    {
        static readonly SuperDesktop.Tools.SimpleTaskPool s_r_downloadImageTaskPool = new Tools.SimpleTaskPool(6);

        public static void Execute(Action downloadAction)
        {
            s_r_downloadImageTaskPool.Add(downloadAction);
        }

        public static void Clear()
        {
            s_r_downloadImageTaskPool.Clear();
        }

    }
}
