// Stands in for the maker's app host (Netpower.AppBase.AppManager): holds the app config and the
// account, data, payment, analysis and A/B test managers the program registers and reads.
// The service windows (dev, feedback, AI customer service) need the maker's servers: they open nothing.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Netpower.Analysis;
using Netpower.AppBase.Data;
using Netpower.AppBase.Pay;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;

namespace Netpower.AppBase
{
    public class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        public AppConfig Config { get; private set; } = new AppConfig();
        public AppInfo AppInfo => Config.AppInfo;
        public LegalInfo LegalInfo { get; } = new LegalInfo();
        public IocRegistry Ioc { get; }
        public Account.AccountManager Account { get; internal set; } = new Account.AccountManager();
        public DataManager DataManager { get; internal set; } = new DataManager();
        public PaymentManager Payment { get; internal set; } = new PaymentManager();
        public AnalysisManager Analysis { get; } = new AnalysisManager();
        public ABTestManager ABTest { get; } = new ABTestManager();
        /// <summary>True when this run is the first one that recorded its launch time.</summary>
        public bool IsFirstRun { get; private set; }

        public AppManager() => Ioc = new IocRegistry(this);

        /// <summary>Data folder of the app: %AppData%\&lt;package&gt;.</summary>
        public string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            AppInfo?.Package ?? AppDomain.CurrentDomain.FriendlyName);

        public void EnabledDevLogs() => Logger.Enabled = true;

        /// <summary>Takes the config, moves logs and local store into the app's data folder and records the first launch.</summary>
        public void SetAppConfig(AppConfig config)
        {
            Config = config ?? new AppConfig();
            Logger.LogFolder = Path.Combine(DataFolder, "Logs");
            DataManager.LocalStore.Load(Path.Combine(DataFolder, "LocalStore.json"));
            if (AppInfo == null) return;
            if (!DataManager.LocalStore.TryGet("FirstLaunch", out long first) || first <= 0)
            {
                first = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                DataManager.LocalStore.Set("FirstLaunch", first);
                IsFirstRun = true;
            }
            AppInfo.FirstLaunch = first;
        }

        public Task InitAnalysisAsync() => Task.CompletedTask;

        public void OpenDevWindow() { }
        public void OpenAiCustomerServiceWindow() { }
        public void OpenFeedbackWindow(Window owner) { }
    }

    /// <summary>Registers the managers the program picks.</summary>
    public class IocRegistry
    {
        private readonly AppManager app;
        internal IocRegistry(AppManager app) => this.app = app;
        public IocRegistry RegisterAccountManager<T>() where T : Account.AccountManager, new() { app.Account = new T(); return this; }
        public IocRegistry RegisterDataManager<T>() where T : DataManager, new() { app.DataManager = new T(); return this; }
        public IocRegistry RegisterPaymentManager<T>() where T : PaymentManager, new() { app.Payment = new T(); return this; }
    }

    public class AppConfig
    {
        public CompanyInfo CompanyInfo { get; set; }
        public AppInfo AppInfo { get; set; }
        public ABTestConfig ABTestConfig { get; set; }
        public string SemInstallerNameFile { get; set; }
        public string SemApiConfigUrl { get; set; }
    }

    public enum CompanyEntityType { 北京情汇移动科技有限公司 }

    public class CompanyInfo { public CompanyEntityType CompanyEntity { get; set; } }

    public class ABTestConfig { public string DownloadUrl { get; set; } }

    public class LegalInfo
    {
        public string UserAgreementUrl { get; set; }
        public string PrivacyPolicyUrl { get; set; }
        public string VipAgreementUrl { get; set; }
        public string PromotionAgreementUrl { get; set; }
    }

    /// <summary>A/B test roles. Roles come from the maker's config server, which is not reached: no test has a role.</summary>
    public class ABTestManager
    {
        public bool IsRole(string testName, string role) => false;
    }

    public class UserChangingEventArgs : EventArgs
    {
        public User OldUser { get; set; }
        public User NewUser { get; set; }
    }
}
