/*
 * Loads the membership goods for the current data-services platform and lists them in the goods
 * collection, highest price first. The ids come from the entry in the "goods" configuration
 * section whose Platform matches App.Config.DataServicesPlatform. The goods are fetched through
 * AppManager.Current.Payment. They pass through the base class's ModifyGoods for display names and
 * reference prices before they are listed. IsGoodsLoading stays true for the whole load and is
 * always cleared in finally. The class also exposes two observable collections for simulated buyer
 * entries and question-and-answer entries.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using FakeUser;
using GalaSoft.MvvmLight.Messaging;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Netpower.Models.App;
using System.Windows.Threading;

namespace SuperDesktop.ViewModels
{
    public class VipViewModel:VipViewModelBase
    {
        public override string WindowName => "Vip界面";

        private readonly DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMinutes(1) };

        #region 模拟数据

        /// <summary>
        /// 虚拟购买信息
        /// </summary>
        public ObservableCollection<FakeVipUser> FakeVipUsers { get; } = new ObservableCollection<FakeVipUser>();

        /// <summary>
        /// 虚拟用户问答
        /// </summary>
        public ObservableCollection<FakeAskInfo> FakeAskInfos { get; } = new ObservableCollection<FakeAskInfo>();
        #endregion

        public VipViewModel()
        {
            timer.Tick += (sender, e) =>
            {
                foreach (var fakeUser in FakeVipUsers)
                {
                    fakeUser.BuyTime++;
                    if (fakeUser.BuyTime >= 60)
                        fakeUser.BuyTime = 1;
                    fakeUser.RaisePropertyChanged(nameof(fakeUser.BuyTime));
                }
            };
        }

        /// <summary>
        /// 加载商品
        /// </summary>
        protected override async Task LoadGoodsAsync()
        {
            try
            {
                // The flag is raised before the design-mode check, so finally clears it even when
                // nothing is fetched.
                IsGoodsLoading = true;
                // In the designer nothing is fetched, and the collection keeps whatever it already
                // holds.
                if (Netpower.UI.Mvvm.UIVm.IsInDesignMode == false)
                {
                    // GetValue binds the "goods" section to a list of GoodsCode. If the section is
                    // missing or no entry matches the platform, the null-conditional chain yields
                    // null, and a null id array is passed on.
                    var goodsCode = App.Configuration.GetValue<IList<GoodsCode>>("goods")?.FirstOrDefault(t => t.Platform == App.Config.DataServicesPlatform);

                    var goodsInfos = await AppManager.Current.Payment.GetGoodsByIdsAsync(goodsCode?.CustomIds.ToArray());
                    // The fetched objects are adjusted in place before they are listed.
                    // receivedCoupon keeps its default of false here, so no coupon is taken off
                    // any price.
                    await ModifyGoods(goodsInfos);
                    if (GoodsCollection != null)
                        GoodsCollection.Clear();
                    // The items are sorted by Price after ModifyGoods has run, so the adjusted
                    // prices decide the order. For example, goods priced 30, 198 and 98 are added
                    // as 198, 98, 30.
                    foreach(var p in  goodsInfos.OrderByDescending(p=>p.Price))
                    {
                        GoodsCollection?.Add(p);
                    }

                    // This selects the most expensive item. If the collection is empty, null is
                    // passed.
                    this.SelectGoods(this.GoodsCollection?.FirstOrDefault());
                }
            }
            catch
            {

            }
            finally
            {
                IsGoodsLoading = false;
            }
        }

        /// <summary>
        /// 假数据
        /// </summary>
        private void CreateFakeUsers()
        {
            FakeVipUsers.Clear();
            FakeAskInfos.Clear();
            var users = new List<FakeUserInfo>();
            var fakeVipUserCount = 16;
            while (users.Count < fakeVipUserCount + (FakeAskInfo.Questions.Count * 2))
            {
                var user = UserCreator.GetNewUserInfo();
                if (users.Any(x => x.ID == user.ID) == false)
                    users.Add(user);
            }

            for (var i = 0; i < fakeVipUserCount; i++)
            {
                var fakeVipUser = new FakeVipUser
                {
                    Name = users[i].Name,
                    Avatar = users[i].Avatar,
                };
                FakeVipUsers.Add(fakeVipUser);
            }

            var array = FakeAskInfo.Questions.ToArray();
            for (var i = fakeVipUserCount; i < users.Count - 1; i += 2)
            {
                var questionAnswer = array[(i - fakeVipUserCount) / 2];

                var fakeAskInfo = new FakeAskInfo
                {
                    AskAvatar = users[i].Avatar,
                    AnswerAvatar = users[i + 1].Avatar,
                    Ask = questionAnswer.Key,
                    Answer = questionAnswer.Value
                };

                FakeAskInfos.Add(fakeAskInfo);
            }
        }

        private void Close(Window window)
        {
        }
    }
}
