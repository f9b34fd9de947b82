/*
 * Searches installed apps, folders and files by name for a search box. LoadEntriesAsync builds
 * three in-memory lists at construction: apps come from the Windows AppsFolder known folder, and
 * folders and files are split from one scan by QueryEngine's Engine. Each TextChanged cancels the
 * previous search through _cts, filters the lists on a worker thread and then, on the dispatcher,
 * replaces SearchInfos with at most 100 matches, which also sets HasData. Clicking a result opens
 * it through the shell, and OpenPath selects it in Explorer.
 */
using Microsoft.WindowsAPICodePack.Shell;
using QueryEngine;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SuperDesktop.ViewModels
{
    public class SearchViewModel : ViewModelBase
    {

        private bool hasData;

        /// <summary>
        /// Replaced wholesale by LoadEntriesAsync once the scan finishes, so searches typed before
        /// then match only the app list.
        /// </summary>
        private List<FileAndDirectoryEntry> fileEntries = new List<FileAndDirectoryEntry>();
        private List<FileAndDirectoryEntry> folderEntries = new List<FileAndDirectoryEntry>();
        private List<FileAndDirectoryEntry> programEntries = new List<FileAndDirectoryEntry>();
        /// <summary>
        /// 搜索数据
        /// </summary>
        public bool HasData
        {
            get
            {
                return hasData;
            }
            set
            {
                hasData = value;
                // The event name is the property "HasData", so bindings to HasData are told of changes.
                RaisePropertyChanged("HasData");
            }
        }

        private ObservableCollection<FileAndDirectoryEntry> searchInfos = new ObservableCollection<FileAndDirectoryEntry>();
        public ObservableCollection<FileAndDirectoryEntry> SearchInfos
        {
            get => searchInfos;
            set
            {
                Set(() => SearchInfos, ref searchInfos, value);
                // HasData turns true for one or more results.
                if (value.Count > 0)
                    HasData = true;
                else
                    HasData = false;
            }
        }



        public SearchViewModel()
        {
            // LoadEntriesAsync is async void and not awaited: the app enumeration before its first
            // await runs here on the constructing thread, while the file scan continues in the
            // background.
            LoadEntriesAsync();
        }




        private FileAndDirectoryEntry currentItem;
        public FileAndDirectoryEntry CurrentItem
        {
            get
            {
                return currentItem;
            }
            set
            {
                currentItem = value;
                RaisePropertyChanged("CurrentItem");
            }
        }

        private string searchText;
        public string SearchText { get => searchText; set => Set(() => SearchText, ref searchText, value); }

        private RelayCommand<FileAndDirectoryEntry> itemClickCommand;

        /// <summary>
        /// 根据关键字打开文件搜索结果
        /// </summary>
        public RelayCommand<FileAndDirectoryEntry> ItemClickCommand => itemClickCommand ?? (new RelayCommand<FileAndDirectoryEntry>(OnItemClick));
        private void OnItemClick(FileAndDirectoryEntry entry)
        {
            // Position is reported 1-based: the third result gives 3, and an entry missing from
            // SearchInfos gives IndexOf -1, reported as 0.
            GeneralHelper.ReportButtonClickEvent("文件搜索", "打开文件");
            // 埋点-点击文件搜索结果项
            Helpers.SDTrackHelper.ReportFileSearchClick("main_window", entry, SearchInfos.IndexOf(entry) + 1);
            // Folders and plain files open only if they still exist on disk, so stale index
            // entries are skipped silently.
            if (entry.IsFolder)
            {
                if (Directory.Exists(entry.FullFileName))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = entry.FullFileName,
                        UseShellExecute = true,
                        Verb = "open"
                    });

                }
            }
            else
            {
                if (entry.IsProgram)
                {
                    // Any error from the explorer launch is swallowed, so a missing app just does
                    // nothing.
                    try
                    {
                        // 应用：通过 shell:AppsFolder 启动
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = $"shell:AppsFolder\\{entry.AppUserModelID}",
                            UseShellExecute = true
                        });
                    }
                    catch (Exception)
                    {
                        // 忽略异常
                    }
                }
                else
                {
                    if (File.Exists(entry.FullFileName))
                    {
                        // 直接使用文件路径打开文件
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = entry.FullFileName,
                            UseShellExecute = true
                        });
                    }
                }

            }
        }



        private RelayCommand<TextChangedEventArgs> textChangedCommand;
        public RelayCommand<TextChangedEventArgs> TextChangedCommand => textChangedCommand ?? (new RelayCommand<TextChangedEventArgs>(TextChanged));

        /// <summary>
        /// 用来保存最近一次搜索任务的 CancellationTokenSource
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// 搜索框内容变化
        /// </summary>
        /// <param name="args"></param>
        public async void TextChanged(TextChangedEventArgs args)
        {

            if (args.Source is TextBox tb)
            {
                var filterString = tb.Text;

                // Cancelling the older source first means that even clearing the box stops an
                // older search from filling the list afterwards.
                if (_cts != null)
                {
                    _cts.Cancel();
                }
                _cts = new CancellationTokenSource();
                CancellationToken token = _cts.Token;

                if (!string.IsNullOrEmpty(filterString))
                {
                    var searchStopwatch = Stopwatch.StartNew();
                    // The list is emptied before filtering starts, so old results disappear while
                    // the new search runs.
                    await Application.Current.Dispatcher.InvokeAsync(() => SearchInfos.Clear());
                    var tempSearchInfos = new List<FileAndDirectoryEntry>();

                    try
                    {
                        // The token only stops Task.Run from starting the work if it is already
                        // cancelled, which surfaces as OperationCanceledException; once started,
                        // filtering runs to the end, and the check below discards outdated
                        // results.
                        await Task.Run(() =>
                        {
                            // Results come in a fixed order: programs, then folders, then files.
                            // Programs, folders and files all match on name.
                            var programs = programEntries.Where(f => f.FileName?.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) > -1);
                            // With FileName?. a null name gives null, and null > -1 is false, so
                            // nameless entries never match; matching ignores case, so "doc" finds
                            // "MyDocs".
                            var folders = folderEntries.Where(f => f.FileName?.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) > -1);
                            var files = fileEntries.Where(f => f.FileName?.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) > -1);

                            lock (tempSearchInfos)
                            {
                                tempSearchInfos.AddRange(programs);
                                tempSearchInfos.AddRange(folders);
                                tempSearchInfos.AddRange(files);
                            }
                        }, token);

                        // 只在任务未被取消时更新界面
                        if (!token.IsCancellationRequested)
                        {
                            // Runs only when no newer keystroke has cancelled this search, so a
                            // slow, outdated search cannot overwrite newer results.
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                // Caps the display at 100 in programs, folders, files order: with
                                // 250 matches the first 100 are shown, while the report below
                                // still counts 250.
                                if (tempSearchInfos.Count >= 100)
                                {
                                    SearchInfos = new ObservableCollection<FileAndDirectoryEntry>(tempSearchInfos.Take(100));
                                }
                                else
                                {
                                    SearchInfos = new ObservableCollection<FileAndDirectoryEntry>(tempSearchInfos);
                                }
                                
                                searchStopwatch.Stop();
                                // 埋点-文件搜索结果
                                Helpers.SDTrackHelper.ReportFileSearchResult("main_window", 
                                    filterString.Length, tempSearchInfos.Count, searchStopwatch.ElapsedMilliseconds);
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // 忽略取消异常
                    }
                    catch (Exception ex)
                    {
                        // Other failures stop the timer and are reported with the query length and
                        // elapsed time; the list stays as it was cleared above.
                        searchStopwatch.Stop();
                        // 埋点-文件搜索失败
                        Helpers.SDTrackHelper.ReportFileSearchFailure("main_window", 
                            filterString.Length, searchStopwatch.ElapsedMilliseconds, ex);
                    }
                }
                else
                {
                    // HasData is reset here because Clear does not pass through the SearchInfos
                    // setter.
                    SearchInfos.Clear();
                    HasData = false;
                }
            }
        }

        private RelayCommand<FileAndDirectoryEntry> openPathCommand;
        public RelayCommand<FileAndDirectoryEntry> OpenPathCommand => openPathCommand ?? (new RelayCommand<FileAndDirectoryEntry>(OpenPath));

        private void OpenPath(FileAndDirectoryEntry entry)
        {
            // Checks that the entry's Path folder exists, then passes FullFileName to /select,
            // which opens the containing folder with the item highlighted, e.g.
            // "/select,C:\Docs\a.txt".
            if (Directory.Exists(entry.Path))
            {
                GeneralHelper.ReportButtonClickEvent("文件搜索", "打开文件所在路径");
                // 埋点-点击文件搜索结果项
                Helpers.SDTrackHelper.ReportFileSearchClick("main_window", entry, SearchInfos.IndexOf(entry) + 1);
                Process.Start("explorer.exe", "/select," + entry.FullFileName);
            }
        }


        private async void LoadEntriesAsync()
        {
            // Known folder id of the virtual Applications folder, which lists installed desktop
            // and Store apps.
            Guid FOLDERID_AppsFolder = new Guid("{1e87508d-89c2-42f0-8a7e-645a0f50ca58}");
            IKnownFolder konwnFolder = KnownFolderHelper.FromKnownFolderId(FOLDERID_AppsFolder);
            foreach (var app in konwnFolder)
            {
                // 设置图片的大小，处理图片清晰度
                app.Thumbnail.CurrentSize = new Size(96, 96);
                programEntries.Add(new FileAndDirectoryEntry(app.Name, app.ParsingName, app.Thumbnail.BitmapSource));
            }
            await Task.Run(() =>
            {
                try
                {
                    var fileAndFolders = Engine.GetAllFilesAndDirectories();
                    // One scan is split by IsFolder into two lists; a failure leaves both lists as
                    // they were, which is empty on first load.
                    fileEntries = fileAndFolders.Where(f => !f.IsFolder).ToList();
                    folderEntries = fileAndFolders.Where(f => f.IsFolder).ToList();
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
