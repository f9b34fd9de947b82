/*
 * Runs the app's startup sequence and wraps analytics reporting. InitGeneral enables logs and
 * registers the account, data and payment managers. It then builds the app config, starts
 * analysis, registers login providers and payment methods per publish platform, handles an
 * uninstall command-line flag, and sets the legal-document links, in that order. The login and
 * payment steps switch on the platform held in the AppInfo that InitAppConfig passes to
 * SetAppConfig, so that step comes first. EnsureStartupLoginAsync separately runs a one-time,
 * platform-dependent auto-login whose task all callers share, and most Report methods send one
 * analytics event with a fixed name and fixed parameter keys.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Netpower.Analysis.Models;
using SuperDesktop.Helpers;
using Netpower.Common;
using Netpower.AppBase;
using Netpower.AppBase.Account;
using Netpower.AppBase.Data;
using Netpower.AppBase.Pay;
using Netpower.Common.WinApi;
using Netpower.Models.App;
using Netpower.AppBase.Models.Api;
using Netpower.Common.AppLike;
using Netpower.AppBase.Models.CastScreen;
using Microsoft.Win32;
using System.Diagnostics;
using Account = Netpower.AppBase.Account.AccountManager;
using Netpower.AppBase.Account.ViewModels;

namespace SuperDesktop.Helpers
{
    public class GeneralHelper
    {
        public static PublishPlatform Platform = PublishPlatform.Netpower;
        public static bool IsYSGPack = false;
        /// <summary>
        /// Holds the single startup-login task once it has been started; stays null until
        /// EnsureStartupLoginAsync is first called.
        /// </summary>
        private static Task startupLoginTask;

        /// <summary>
        /// The first call starts LoginAtStartupAsync and caches its task; later calls get that same
        /// task, so the login runs once per process and is not retried. Because LoginAtStartupAsync
        /// catches every exception, awaiting the cached task does not throw.
        /// </summary>
        public static Task EnsureStartupLoginAsync()
                {
                    return startupLoginTask ?? (startupLoginTask = LoginAtStartupAsync());
                }

        private static async Task LoginAtStartupAsync()
        {
            try
            {
                var account = AppManager.Current.Account;
                // A null AppInfo makes the switch value null, which matches no case and takes the
                // default branch, the plain TryAutoLoginAsync.
                switch (AppManager.Current.AppInfo?.Platform)
                {
                    // evritra and, below, qhjoinvip make no login attempt at startup.
                    case PublishPlatform.evritra:
                        break;
                    case PublishPlatform.WxOfficial:
                    case PublishPlatform.WxOfficialYSG:
                    case PublishPlatform.QHYX:
                    case PublishPlatform.featurephoneYSG:
                        {
                            // If the current user is not a device account, it first switches to
                            // one: it registers the device account, makes it current and turns off
                            // use of its VIP info. This matches what InitLogin sets up for QHYX
                            // and featurephoneYSG.
                            if (account.User.AccountType != AccountType.NetpowerDevice)
                            {
                                account.RegisterNetpowerDeviceAccount();
                                account.UseNetpowerDeviceAccount();
                                account.EnableUsingNetpowerDeviceVipInfo(false);
                            }

                            await account.TryAutoLoginWithCacheOrNetpowerDeviceAsync();
                            // When the device user id comes back as "0", the session is logged out
                            // and the auto-login is tried exactly once more; the second result is
                            // kept whatever it is.
                            if (account.User.VipDeviceUserId == "0")
                            {
                                await account.LogoutAsync();
                                await account.TryAutoLoginWithCacheOrNetpowerDeviceAsync();
                            }

                            break;
                        }
                    case PublishPlatform.qhjoinvip:
                        break;
                    case PublishPlatform.featurephone:
                        // featurephone gets the same plain auto-login as the default branch.
                        await account.TryAutoLoginAsync();
                        break;
                    // Netpower is listed only for readability; it behaves the same as any unlisted
                    // platform.
                    case PublishPlatform.Netpower:
                    default:
                        await account.TryAutoLoginAsync();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged at debug level, so startup continues with whatever
                // account state was reached.
                NetpowerDev.Logger.Debug($"Startup login failed: {ex}", "Startup");
            }
        }



        #region 初始化

        /// <summary>
        ///     通用的初始化内容
        /// </summary>
        public static async Task InitGeneral()
        {

            // Logging is enabled first so the startup message and every later step are recorded.
            AppManager.Current.EnabledDevLogs();
            NetpowerDev.Logger.Info("程序启动", "OnStartup");


            // The managers are registered before any use of AppManager.Current.Account below.
            AppManager.Current.Ioc.RegisterAccountManager<Account>().RegisterDataManager<DataManager>()
                .RegisterPaymentManager<PaymentManager>();
            // Removing the handler before adding it keeps a single subscription even if
            // InitGeneral runs more than once.
            AppManager.Current.Account.UserChanging -= Account_UserChanging;
            AppManager.Current.Account.UserChanging += Account_UserChanging;


            // Order matters: InitLogin and InitPayment switch on
            // AppManager.Current.AppInfo.Platform, which comes from the config that InitAppConfig
            // sets.
            await InitAppConfig();
            await AppManager.Current.InitAnalysisAsync();
            await InitLogin();
            await InitPayment();

            // If the uninstall flag is on the command line, this runs the uninstaller and shuts
            // the application down.
            UninstallRetention(Environment.GetCommandLineArgs());
            // The VIP trial is enabled here for every platform; the WxOfficial branches of
            // InitLogin also enable it earlier.
            AppManager.Current.Account.EnabledVipTrial();
            InitAccount();


        }

        private static void InitAccount()
        {

            // Chinese links are the default. Any culture whose name is not zh-cn, compared
            // case-insensitively through ToLower, gets the English set, so zh-TW and en-US both
            // get English.
            string userAgreementUrl = @"https://policy.example/privacy_policy/superdesktop/protocol_other_cn.html";
            string privacyPolicyUrl = @"https://policy.example/privacy_policy/superDesktop/policy_cn.html";
            string vipAgreementUrl = @"https://policy.example/privacy_policy/superdesktop/subscription_instructions_windows.html";
            string promotionAgreementUrl = @"https://policy.example/privacy_policy/superdesktop/coupon_rules_windows.html";
            if (CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
            {
                userAgreementUrl = @"https://policy.example/privacy_policy/superdesktop/protocol_windows_en.html";
                privacyPolicyUrl = @"https://policy.example/privacy_policy/superdesktop/policy_windows_en.html";
                vipAgreementUrl = @"https://policy.example/privacy_policy/superdesktop/subscription_instructions_windows_en.html";
                promotionAgreementUrl = @"https://policy.example/privacy_policy/superdesktop/coupon_rules_windows_en.html";
            }

            AppManager.Current.LegalInfo.UserAgreementUrl = userAgreementUrl;
            AppManager.Current.LegalInfo.PrivacyPolicyUrl = privacyPolicyUrl;
            AppManager.Current.LegalInfo.VipAgreementUrl = vipAgreementUrl;
            AppManager.Current.LegalInfo.PromotionAgreementUrl = promotionAgreementUrl;
        }

        public static void UninstallRetention(string[] args)
        {
            try
            {
                // Matches the exact, case-sensitive argument "UninstallRetention". The first
                // element from GetCommandLineArgs is the executable path, which never matches.
                var any = args.Any(x => x.Equals("UninstallRetention"));
                if (any)
                {
                    // On the UI dispatcher, the auto-login runs on the thread pool and Wait holds
                    // until it finishes, so the login completes before Uninstall.exe is launched
                    // and ExitApp shuts the app down.
                    Application.Current.Dispatcher.Invoke(() =>
                    {




                        Task.Run(async () =>
                        {
                            await AppManager.Current.Account.TryAutoLoginAsync();


                        }).Wait();


                        Uninstall();

                        ExitApp();
                    });
                }
            }
            catch (Exception)
            {
                // Any failure in this path, including a login exception surfaced through Wait and
                // Invoke, still shuts the app down.
                ExitApp();
            }
        }

        /// <summary>
        /// Launches Uninstall.exe from the application's base directory with no arguments and does
        /// not wait for it. Disposing the Process object only releases this process's handle, and
        /// start failures are caught, so the caller still reaches ExitApp.
        /// </summary>
        private static void Uninstall()
        {
            // 获取Uninstall.exe的路径
            string uninstallExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.exe");

            // 设置ProcessStartInfo对象的属性
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = uninstallExePath,
                Arguments = "",
                UseShellExecute = true,
                CreateNoWindow = true,
            };

            try
            {
                // 创建Process对象并启动卸载程序
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                }
            }
            catch (Win32Exception w)
            {
                // 启动失败时的错误处理
            }
            catch (Exception e)
            {
                // 其他异常的处理
            }

        }

        private static void ExitApp()
        {
            Application.Current.Shutdown();
        }

        private static Task InitAppConfig()
        {

            // Version is the executing assembly's four-part version, for example 1.2.0.0. Platform
            // comes from App.Config and drives every later platform switch.
            var info = new AppInfo
            {
                AppIcon = "/SuperDesktop;component/Properties/app.ico",
                AppName = App.Config.ProductName,
                Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Package = @"windows.torlavex.superdesktop",
                Platform = App.Config.DataServicesPlatform,                
                NetpowerApiKey = @"YOUR_API_KEY",
            };
            // Channel builds replace the default icon. Only evritra and qhjoinvip are covered.
            if (App.Config.DataServicesPlatform == PublishPlatform.evritra) {
                info.AppIcon = "/SuperDesktop;component/Properties/app.evritra.ico";
            }
            if (App.Config.DataServicesPlatform == PublishPlatform.qhjoinvip)
            {
                info.AppIcon = "/SuperDesktop;component/Properties/app_qihujoinvip.ico";
            }

            var config = new AppConfig
            {
                CompanyInfo = new CompanyInfo
                {
                    CompanyEntity = CompanyEntityType.北京情汇移动科技有限公司
                },
                AppInfo = info,
                ABTestConfig = new ABTestConfig()
                {
                    DownloadUrl =
                        "https://config.example/pc-config/SuperDesktop/SuperDesktop_ABTest.json",
                }
            };
            // For QHYX and featurephoneYSG, the SEM installer-name file is placed at <roaming
            // AppData>\<Package>\Configs\DownExeName.txt, and a remote SEM config URL is also set.
            if (info.Platform is PublishPlatform.QHYX or PublishPlatform.featurephoneYSG)
            {
                config.SemInstallerNameFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    info.Package, "Configs", "DownExeName.txt");
                config.SemApiConfigUrl =
                    "https://config.example/pc-config/SuperDesktop/SuperDesktop_Install_Config.json";
            }

            //不打包义商宫搜索
            if(info.Platform == PublishPlatform.Microsoft) {
                // This writes the shared App.Config, not the AppConfig being built here.
                App.Config.SearchVisible = false;
            }

            // Everything in this method is synchronous; the returned task is already completed.
            AppManager.Current.SetAppConfig(config);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers login providers per channel. evritra and qhjoinvip register none.
        /// </summary>
        private static Task InitLogin()
        {
            // Each branch that registers providers then makes one of them current with a Use call.
            // The QHYX and featurephoneYSG branch also registers the device account that
            // LoginAtStartupAsync logs in with.
            switch (AppManager.Current.AppInfo.Platform)
            {
                case PublishPlatform.evritra:
                    {
                        break;

                    }
                case PublishPlatform.WxOfficial:
                case PublishPlatform.WxOfficialYSG:
                    {
                        // For WxOfficial and WxOfficialYSG, the Wx official account is made
                        // current, while the device account is only registered.
                        AppManager.Current.Account.EnabledVipTrial();
                        AppManager.Current.Account.RegisterWxOfficialAccount();
                        AppManager.Current.Account.RegisterNetpowerDeviceAccount();
                        AppManager.Current.Account.UseWxOfficialAccount();
                        break;

                    }
                case PublishPlatform.qhjoinvip:
                    {
                        break;
                    }
                case PublishPlatform.QHYX:
                case PublishPlatform.featurephoneYSG:
                    {
                        AppManager.Current.Account.RegisterWxAliAccount(options =>
                        {
                            options.WxConfig = new WxQrcodeLoginConfig()
                            {
                                OpenIdAndUnionId_DualLoginEnabled = true,
                            };
                        });
                        AppManager.Current.Account.RegisterNetpowerDeviceAccount();
                        AppManager.Current.Account.UseWxAliAccount();
                        // Device VIP info stays off here, the same setting LoginAtStartupAsync
                        // applies.
                        AppManager.Current.Account.EnableUsingNetpowerDeviceVipInfo(false);
                        break;

                    }
                case PublishPlatform.Microsoft:
                    {
                        AppManager.Current.Account.RegisterMicrosoftAccount();
                        AppManager.Current.Account.UseMicrosoftAccount();
                        // This login is started without being awaited, so InitLogin returns before
                        // it completes.
                        AppManager.Current.Account.TryAutoLoginWithMicrosoftAsync();
                        break;
                    }
                case PublishPlatform.Netpower:
                default:
                    {
                        // Netpower and any unlisted platform, such as featurephone, use Wx/Ali
                        // login with OpenId and UnionId dual login turned on.
                        AppManager.Current.Account.RegisterWxAliAccount(options =>
                        {
                            options.WxConfig = new WxQrcodeLoginConfig()
                            {
                                OpenIdAndUnionId_DualLoginEnabled = true,
                            };
                        });
                        AppManager.Current.Account.UseWxAliAccount();
                        break;
                    }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// 初始化支付
        /// </summary>
        /// <returns></returns>
        private static Task InitPayment()
        {
            // QR-code payment state polling is turned on for all platforms before the switch. This
            // includes evritra and qhjoinvip, which register no payment method.
            AppManager.Current.Payment.AutoQueryQrcodePayState();
            switch (AppManager.Current.AppInfo.Platform)
            {
                case PublishPlatform.evritra:
                case PublishPlatform.qhjoinvip:
                    {
                        break;
                    }
                case PublishPlatform.Microsoft:
                case PublishPlatform.WxOfficial:
                case PublishPlatform.WxOfficialYSG:
                    {
                        // Microsoft, WxOfficial and WxOfficialYSG register only Microsoft pay.
                        AppManager.Current.Payment.RegisterMicrosoftPay();
                        break;
                    }
                case PublishPlatform.featurephoneYSG:
                case PublishPlatform.featurephone:
                case PublishPlatform.Netpower:
                default:
                    {
                        // Every other platform gets both Wx and Ali QR-code pay; this includes
                        // QHYX, which is not listed and so falls to the default.
                        AppManager.Current.Payment.RegisterWxQrcodePay(new WxQrcodePayConfig()
                        {
                            AppId = "YOUR_WX_APP_ID"
                        });
                        AppManager.Current.Payment.RegisterAliQrcodePay(new AliQrcodePayConfig()
                        {
                            AppId = "YOUR_ALI_APP_ID"
                        });
                        break;
                    }
            }
            return Task.CompletedTask;
        }


        /**
         * 授权商品或类型与节点匹配
         */
        private static Task RegisterCommodityView()
        {



            return Task.CompletedTask;
        }

        #endregion

        #region 埋点事件上报

        //自定义事件
        public static void ReportCustomEvent(string eventName, CustomEventParams pairs)
        {
            // Sends the caller's parameters unchanged under the given event name.
            AppManager.Current.Analysis.SendEvent(new CustomEventData()
            {
                EventName = eventName,
                Params = pairs
            });
        }

        //自定义事件:vip状态
        public static void ReportVipStatus(bool isVip)
        {
            // Sent as the event vipStatus with a single key, Status, holding the bool.
            AppManager.Current.Analysis.SendEvent(new CustomEventData()
            {
                EventName = "vipStatus",
                Params = new CustomEventParams()
                {
                    ["Status"] = isVip
                }
            });
        }

        //自定义事件:崩溃信息上报
        public static void ReportException(Exception e)
        {
            // Both overloads pass the input straight to the analysis service's exception event.
            AppManager.Current.Analysis.SendExceptionEvent(e);
        }

        //自定义事件:崩溃信息上报
        public static void ReportException(ExceptionEventParams pa)
        {
            AppManager.Current.Analysis.SendExceptionEvent(pa);
        }

        //自定义事件:按钮点击事件上报
        //location:按钮位置  image 
        //actionType:行为  CLick
        //示例：ReportButtonClickEvent("image", "CLick"); 
        public static void ReportButtonClickEvent(string location, string actionType)
        {
            // Keys are Location and ActionType. ReportQhTaskStimulateEvent uses the same keys
            // under a different event name.
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "ButtonClick",
                Params = new CustomEventParams()
                {
                    ["Location"] = location,
                    ["ActionType"] = actionType
                }
            });
        }

        /// <summary>
        /// //自定义事件:个性化-皮肤上报事件
        /// </summary>
        /// <param name="location">位置</param>
        /// <param name="name">名称</param>
        /// 示例：ReportArrangeSkinEvent("DesktopSetting", "default");       
        public static void ReportArrangeSkinEvent(string location, string name)
        {
            // Sent as PartitionedExperience rather than a skin-named event, with the keys Location
            // and Name.
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "PartitionedExperience",
                Params = new CustomEventParams()
                {
                    ["Location"] = location,
                    ["Name"] = name
                }
            });
        }

        //自定义事件:打开vip会员页面事件上报
        //location:位置  商品类型 dafult：默认 VIP; SVIP; bao; 800; 自定义  Source 来源 下面是目前枚举值
        //自定义事件:非会员使用弹框自动展示/用户主动点击事件上报
        //location:按钮位置  image 
        //actionType:行为  CLick   
        //弹框来源:默认为空,用户主动打开: Click   自动展示:AutoShow 
        //示例1：ReportOpenVipPageEvent("VIP", "default");       
        //示例2：ReportOpenVipPageEvent("SVIP", "default");  
        //示例3：ReportOpenVipPageEvent("BAO", "default");  
        //示例4：ReportOpenVipPageEvent("800", "default");  
        //设置VIP类型：VIP/SVIP/BAO/自定义 ; 设置商品类型：0/30/36/800/自定义; 设置Source来源 default/FreeVip/Skin/Pointer/Ppt/...(枚举)  
        public static void ReportOpenVipPageEvent(string VipType, string Source = "default")
        {
            // Source falls back to "default" when omitted. For example,
            // ReportOpenVipPageEvent("SVIP") sends VipType=SVIP and Source=default.
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "OpenVip",
                Params = new CustomEventParams()
                {
                    ["VipType"] = VipType,
                    ["Source"] = Source
                }
            });
        }


        //自定义事件:屏幕数量事件上报
        //screenCount:屏幕数量 
        //示例：ReportScreenCountEvent(1); 
        public static void ReportScreenCountEvent(int screenCount)
        {
            // The key here is lowercase screenCount, unlike the capitalised keys of most other
            // events.
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "ScreenCount",
                Params = new CustomEventParams()
                {
                    ["screenCount"] = screenCount
                }
            });
        }
        //自定义事件:按钮点击事件数据
        public static CustomEventData ReportButtonClick()
        {
            // Only builds a ButtonClick event with no parameters and does not send it; the caller
            // fills Params and sends it.
            return new CustomEventData
            {
                EventName = "ButtonClick",
            };
        }

        //自定义事件:页面加载事件上报
        //pageName:页面名称
        public static void ReportPageLoadEvent(string pageName)
        {
            // The key is lowercase pageName.
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "PageLoad",
                Params = new CustomEventParams()
                {
                    ["pageName"] = pageName
                }
            });
        }

        //任务激活事件
        public static void ReportQhTaskStimulateEvent(string location, string actionType)
        {
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "QhTaskStimulate",
                Params = new CustomEventParams()
                {
                    ["Location"] = location,
                    ["ActionType"] = actionType
                }
            });
        }
        /// <summary>
        /// 领取任务
        /// </summary>
        /// <param name="TaskStatus"></param>
        /// <param name="TaskId"></param>
        /// <param name="OrderId"></param>
        public static void ReportQhTaskInfoEvent(string TaskStatus, string TaskId, long OrderId)
        {
            // The keys TaskID and OrderID are spelt differently from the parameter names, and
            // OrderId is sent as a long.
            AppManager.Current.Analysis.SendEvent(new CustomEventData
            {
                EventName = "QhAcceptTask",
                Params = new CustomEventParams()
                {
                    ["TaskStatus"] = TaskStatus,
                    ["TaskID"] = TaskId,
                    ["OrderID"] = OrderId
                }
            });
        }

        #endregion

        private static async void Account_UserChanging(object sender, Netpower.AppBase.UserChangingEventArgs e)
        {
            if (e.NewUser != null)
            {
            }

        }
    }
}
