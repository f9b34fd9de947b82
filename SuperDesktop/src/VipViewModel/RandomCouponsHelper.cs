/*
 * Coordinates the random-coupon offer on the payment page. TryShowAsync checks the IsEnabled gate
 * and a process-wide first-call flag, fetches candidate goods by the target's RandomCoupons ids,
 * picks one at random and shows a HandyControl dialog under the caller's token. On a true result,
 * ApplyRandomCouponGoods makes the picked item take the lifetime item's place in the collection.
 * The caller's callbacks then select it, refresh the discount and reload the QR code. An exception
 * during the attempt is swallowed, so the current payment state is left as it was.
 */
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Netpower.AppBase;
using Netpower.Models.App;
using SuperDesktop.Models;
using SuperDesktop.VipViews;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace SuperDesktop.VipViewModel
{
    /// <summary>
    /// 随机优惠券活动的业务协调器。
    /// </summary>
    internal static class RandomCouponsHelper
    {
        /// <summary>固定展示的优惠金额。</summary>
        private const decimal CurrentCouponDiscount = 5M;

        /// <summary>
        /// Shared by every call, since this class is static.
        /// </summary>
        private static readonly Random CouponRandom = new Random();
        /// <summary>
        /// Static, so it persists for the whole process, and the first enabled call after start-up
        /// only sets it and returns without showing anything.
        /// </summary>
        private static bool hasOpenedVipWindow;

        /// <summary>
        /// 返回当前启动是否命中随机优惠券实验组。
        /// </summary>
        public static bool IsCurrentExperimentGroup => App.RandomCouponExperimentGroup;

        public static async Task TryShowAsync(
            string dialogToken,
            ObservableCollection<GoodsInfo> goodsCollection,
            GoodsCode target,
            Action<GoodsInfo> selectGoods,
            Func<Task> loadQrcodeAsync,
            Action<GoodsInfo> updateDiscount)
        {
            if (!IsEnabled(target) || goodsCollection == null)
            {
                return;
            }

            if (!hasOpenedVipWindow)
            {
                hasOpenedVipWindow = true;
                return;
            }

            try
            {
                var permanentGoods = goodsCollection.FirstOrDefault(x => x.VipType == VipType.Lifetime);
                // Blank ids are dropped. A null RandomCoupons list, or one that holds only blank
                // ids, ends the call with no request.
                var ids = target.RandomCoupons?.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

                if (permanentGoods == null || ids == null || ids.Length == 0)
                    return;

                // Null entries in the response are filtered out, and an empty result leaves the
                // goods unchanged.
                var goodsArray = await AppManager.Current.Payment.GetGoodsByIdsAsync(ids);
                var availableGoods = goodsArray?.Where(x => x != null).ToArray();
                if (availableGoods == null || availableGoods.Length == 0)
                    return;

                // Next(n) returns a value from 0 to n − 1, so any returned item can be picked.
                var randomGoods = availableGoods[CouponRandom.Next(availableGoods.Length)];
                var originalPrice = permanentGoods.Price;
                // The coupon is the lifetime item's current price minus the picked item's price.
                // Lifetime at 199 and a picked item at 169 give 30; a dearer pick gives 0.
                var couponAmount = RandomCouponCalculator.GetCouponAmount(originalPrice, randomGoods.Price);

                var result = await HandyControl.Controls.Dialog
                    .Show<RandomCouponsView>(dialogToken)
                    .Initialize<RandomCouponsViewModel>(vm =>
                    {
                        // The dialog's Discount text is always the fixed 5, formatted as "5".
                        vm.Discount = RandomCouponCalculator.FormatPrice(CurrentCouponDiscount);
                        vm.RandomCouponsTemp = RandomCouponCalculator.FormatPrice(couponAmount);
                    })
                    .GetResultAsync<bool>();

                if (result)
                {
                    // The item goes into the collection before selectGoods runs, so the selection
                    // points to a member of the list.
                    ApplyRandomCouponGoods(goodsCollection, permanentGoods, randomGoods, originalPrice);
                    selectGoods?.Invoke(randomGoods);
                    updateDiscount?.Invoke(randomGoods);

                    if (loadQrcodeAsync != null)
                        await loadQrcodeAsync();
                }
            }
            catch
            {
                // Keep the current payment flow usable if activity loading fails.
            }
        }

        /// <summary>
        /// Checked first in TryShowAsync; a false result ends the call before the first-call flag
        /// is touched.
        /// </summary>
        private static bool IsEnabled(GoodsCode target)
        {
            return false;
        }

        /// <summary>
        /// 把随机产品投影成支付页当前选中的产品。
        /// </summary>
        private static void ApplyRandomCouponGoods(
            ObservableCollection<GoodsInfo> goodsCollection,
            GoodsInfo permanentGoods,
            GoodsInfo randomGoods,
            decimal originalPrice)
        {
            // The fetched item is changed in place: it keeps its own Id and Price and takes the
            // lifetime item's name, type and description.
            randomGoods.Name = permanentGoods.Name;
            randomGoods.VipType = permanentGoods.VipType;
            // OrgPrice becomes the lifetime price, so UpdateDiscount later shows the coupon
            // amount: 199 − 169 gives "30".
            randomGoods.OrgPrice = originalPrice;
            randomGoods.Recommended = true;
            randomGoods.Desc1 = permanentGoods.Desc1;

            // Assigning through the indexer replaces the lifetime item at the same position. If
            // that item is no longer in the collection, the picked item is appended instead.
            var index = goodsCollection.IndexOf(permanentGoods);
            if (index >= 0)
            {
                goodsCollection[index] = randomGoods;
                return;
            }

            goodsCollection.Add(randomGoods);
        }
    }
}
