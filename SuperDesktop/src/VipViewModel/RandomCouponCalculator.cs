/*
 * Holds the price arithmetic for random coupons with no UI or payment dependencies: original-price
 * fallback, a coupon amount clamped at zero, and invariant whole-number formatting.
 */
using System.Globalization;

namespace SuperDesktop.VipViewModel
{
    /// <summary>
    /// 随机优惠券相关的纯计算逻辑。
    ///
    /// 这里不依赖界面对象和支付服务，方便后续为价格区间、边界金额等规则补单元测试。
    /// </summary>
    internal static class RandomCouponCalculator
    {
        /// <summary>
        /// 计算随机商品应展示的原价。
        ///
        /// 当商品接口返回的原价大于当前实付价时优先使用接口原价；
        /// 没有有效原价时，使用优惠金额补算原价。
        /// </summary>
        public static decimal GetOriginalPrice(
            decimal currentPrice,
            decimal originalPrice,
            decimal fallbackDiscount)
        {
            // For prices 169, 199 and 5 the result is 199. When the original price is 0, or equal
            // to the current price, it falls back to 169 + 5 = 174.
            return originalPrice > currentPrice ? originalPrice : currentPrice + fallbackDiscount;
        }

        public static decimal GetCouponAmount(decimal originalPrice, decimal discountedPrice)
        {
            var amount = originalPrice - discountedPrice;
            // 199 − 169 gives 30; a discounted price above the original price gives 0, never a
            // negative amount.
            return amount > decimal.Zero ? amount : decimal.Zero;
        }

        public static string FormatPrice(decimal price)
        {
            // The invariant culture keeps the output free of group separators, so 30.00 gives "30"
            // in any locale.
            return price.ToString("0", CultureInfo.InvariantCulture);
        }
    }
}
