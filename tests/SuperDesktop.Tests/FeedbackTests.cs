using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Netpower.AppBase;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;
using Xunit;

namespace SuperDesktop.Tests
{
    [Collection("AppManager")]
    public class FeedbackScreenTests
    {
        [Fact]
        public void FeedbackViewBindsTheRatingsTheValidatedFieldsAndTheSendCommand()
        {
            var xaml = SourceTree.Xaml("Views/FeedbackView.xaml");
            var members = SourceTree.MembersOf("SuperDesktop.ViewModels.FeedbackViewModel");

            var ratings = xaml.Descendants(SourceTree.Wpf + "RadioButton").Select(r => r.BoundPath("IsChecked")).ToArray();
            Assert.Equal(new[] { "IsBestChecked", "IsGeneralChecked", "IsWorstChecked" }, ratings);
            // One parent groups the three choices, so checking one clears the others.
            Assert.Single(xaml.Descendants(SourceTree.Wpf + "RadioButton").Select(r => r.Parent).Distinct());

            var fields = xaml.Descendants(SourceTree.Wpf + "TextBox").ToDictionary(t => t.BoundPath("Text"), t => (string)t.Attribute("Text"));
            Assert.Equal(new[] { "FeedbackContent", "PhoneNumber" }, fields.Keys);
            Assert.All(fields.Values, binding => Assert.Contains("ValidatesOnDataErrors=True", binding));

            var send = Assert.Single(xaml.Descendants(SourceTree.Wpf + "Button"));
            Assert.Equal("FeedbackCommand", send.BoundPath("Command"));
            Assert.All(ratings.Concat(fields.Keys).Append("FeedbackCommand"), m => Assert.Contains(m, members));
        }

        [Fact]
        public void ComplaintViewShowsTheCommitResultWhileShowTipIsSet()
        {
            var xaml = SourceTree.Xaml("Views/ComplaintView.xaml");
            var tip = xaml.Named("CommitTip");

            Assert.Equal("TipViewModel.Content", tip.BoundPath("Text"));
            Assert.Equal("ShowTip", tip.BoundPath("Visibility"));
            Assert.Contains("BooleanToVisibilityConverter", (string)tip.Attribute("Visibility"));
            Assert.Contains(xaml.Descendants(SourceTree.Wpf + "BooleanToVisibilityConverter"), c => (string)c.Attribute(SourceTree.X + "Key") == "BooleanToVisibilityConverter");
            Assert.Subset(SourceTree.MembersOf("SuperDesktop.ViewModels.ComplaintViewModel"), new HashSet<string> { "TipViewModel", "ShowTip", "CommitCommand" });
            Assert.Contains("Content", SourceTree.MembersOf("SuperDesktop.ViewModels.TipViewModel"));
        }

        [Theory]
        [InlineData("Views/ScoreView.xaml", "SuperDesktop.ViewModels.ScoreViewModel", "CloseCommand", "RoastCommand", "EncourageCommand")]
        [InlineData("Views/ScoreControl.xaml", "SuperDesktop.ViewModels.ScoreControlViewModel", "CloseCommand", "GoComplaintCommand", "GoEncourageCommand")]
        public void ScoreDialogsOfferEveryCommandOfTheirViewModel(string view, string viewModel, params string[] commands)
        {
            var bound = SourceTree.Xaml(view).Descendants(SourceTree.Wpf + "Button").Select(b => b.BoundPath("Command"));

            Assert.Equal(commands.OrderBy(c => c), bound.OrderBy(c => c));
            Assert.Subset(SourceTree.MembersOf(viewModel), commands.ToHashSet());
        }

        [Fact]
        public void DefaultVipViewListsTheFakeVipUsersWithAvatarAndName()
        {
            var list = SourceTree.Xaml("VipViews/DefaultVipView.xaml").Named("FakeVipUserList");
            var template = list.Descendants(SourceTree.Wpf + "DataTemplate").Single();

            Assert.Equal("FakeVipUsers", list.BoundPath("ItemsSource"));
            Assert.Contains("FakeVipUsers", SourceTree.MembersOf("SuperDesktop.VipViewModel.DefaultVipViewModel"));
            Assert.Equal("Avatar", template.Descendants(SourceTree.Wpf + "Image").Single().BoundPath("Source"));
            Assert.Equal("Name", template.Descendants(SourceTree.Wpf + "TextBlock").Single().BoundPath("Text"));
            Assert.Subset(SourceTree.MembersOf("SuperDesktop.Models.FakeVipUser"), new HashSet<string> { "Avatar", "Name" });
        }
    }

    public class FeedbackValidationTests
    {
        [Fact]
        public void ACorrectedFieldDropsItsRecordedErrorSoTheFormCanBeSent()
        {
            var vm = new FeedbackViewModel { FeedbackContent = "好用", PhoneNumber = "13812345678" };
            vm.ErrorDictionary["PhoneNumber"] = "earlier error";
            vm.ErrorDictionary["FeedbackContent"] = "earlier error";

            Assert.False(vm.IsValidated());
            Assert.Equal("", vm["PhoneNumber"]);
            Assert.Equal("", vm["FeedbackContent"]);
            Assert.True(vm.IsValidated());
        }

        [Fact]
        public void ValidateAsksTheBindingsToRecheckEveryValidatedField()
        {
            var vm = new FeedbackViewModel();
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            vm.Validate();

            Assert.Equal(new[] { "FeedbackContent", "PhoneNumber" }, raised.OrderBy(n => n));
        }
    }

    public class SurveyExitTests
    {
        private static readonly Type Helper = typeof(SurveyExitHelper);

        private static bool CanShowSurvey(TimeSpan? elapsed) =>
            (bool)Helper.GetMethod("CanShowSurvey", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { elapsed });

        private static Stopwatch SessionWatch =>
            (Stopwatch)Helper.GetField("surveySessionWatch", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void StartupStartsTheSessionTimerSoAQuickFirstRunStoreExitQualifiesForTheSurvey()
        {
            var app = File.ReadAllText(Path.Combine(SourceTree.Root, "SuperDesktop", "src", "App.xaml.cs"));
            Assert.Single(Regex.Matches(app, @"SurveyExitHelper\.StartSurveySessionTimer\(\);"));

            // A first run of the Store build, its data folder (and so its local store) in a temporary folder.
            var folder = Path.Combine(Path.GetTempPath(), "sdsurvey-" + Guid.NewGuid().ToString("N"));
            var savedInfo = AppManager.Current.Config.AppInfo;
            try
            {
                AppManager.Current.SetAppConfig(new AppConfig { AppInfo = new AppInfo { Platform = PublishPlatform.MicrosoftStore, Package = folder } });
                Assert.True(AppManager.Current.IsFirstRun);
                Assert.Null(SessionWatch);
                Assert.False(CanShowSurvey(SessionWatch?.Elapsed));

                SurveyExitHelper.StartSurveySessionTimer();
                var watch = SessionWatch;
                Assert.True(watch.IsRunning);
                Assert.True(CanShowSurvey(watch.Elapsed));
                SurveyExitHelper.StartSurveySessionTimer();
                Assert.Same(watch, SessionWatch);

                // Under three minutes passes, three minutes does not; a survey already shown is not shown again.
                Assert.True(CanShowSurvey(TimeSpan.FromSeconds(179)));
                Assert.False(CanShowSurvey(TimeSpan.FromMinutes(3)));
                StoreEx.TrySet(AppManager.Current.DataManager.LocalStore, "Survey20261103", true);
                Assert.False(CanShowSurvey(watch.Elapsed));
            }
            finally
            {
                StoreEx.TrySet(AppManager.Current.DataManager.LocalStore, "Survey20261103", false);
                AppManager.Current.Config.AppInfo = savedInfo;
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
