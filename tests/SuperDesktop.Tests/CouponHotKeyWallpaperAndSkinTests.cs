using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.VipViewModel;
using Xunit;

namespace SuperDesktop.Tests
{
    public class RandomCouponCalculatorTests
    {
        [Fact]
        public void CouponAmountIsOriginalLessDiscountedPriceAndNeverNegative()
        {
            var original = RandomCouponCalculator.GetOriginalPrice(99m, 0m, 5m);

            Assert.Equal(104m, original);
            Assert.Equal(199m, RandomCouponCalculator.GetOriginalPrice(99m, 199m, 5m));
            Assert.Equal(25m, RandomCouponCalculator.GetCouponAmount(original, 79m));
            Assert.Equal(0m, RandomCouponCalculator.GetCouponAmount(79m, 99m));
            Assert.Equal("30", RandomCouponCalculator.FormatPrice(29.9m));
        }
    }

    public class CombinationKeyConverterTests
    {
        private static readonly CombinationKeyConverter Converter = new CombinationKeyConverter();

        [Fact]
        public void KeyCombinationIsReadAndWrittenAsKeyCodes()
        {
            var keys = JsonConvert.DeserializeObject<List<CombinationKeySaveModel>>("[17,65]", Converter);

            Assert.Equal(new[] { 17, 65 }, keys.ConvertAll(k => k.Key));
            Assert.Equal("[17,65]", JsonConvert.SerializeObject(keys, Converter));
            Assert.Empty(JsonConvert.DeserializeObject<List<CombinationKeySaveModel>>("null", Converter));
        }

        [Fact]
        public void KeyCombinationThatIsNotKeyCodesIsRefused()
        {
            Assert.ThrowsAny<JsonException>(() => JsonConvert.DeserializeObject<List<CombinationKeySaveModel>>("[\"Ctrl\",\"A\"]", Converter));
        }
    }

    public class WallpaperResolutionTests
    {
        [Theory] // the sizes go by name: rows of the app's enum type are dropped from discovery since it is a WinExe
        [InlineData(1920, 1200, nameof(ResolutionSize._1080P))]
        [InlineData(1280, 720, nameof(ResolutionSize._720P))]
        [InlineData(3440, 1440, nameof(ResolutionSize._4K))]
        [InlineData(0, 0, nameof(ResolutionSize._1080P))]
        public void SmallestFrameCoveringTheScreenIsPreferred(int width, int height, string expected)
        {
            Assert.Equal(Enum.Parse<ResolutionSize>(expected), WallpaperResolutionSelector.GetPreferredSize(new[] { new Size(width, height) }));
        }

        [Fact]
        public void EveryScreenMustFitAndFallbacksGoUpThenDown()
        {
            Assert.Equal(ResolutionSize._2K, WallpaperResolutionSelector.GetPreferredSize(new[] { new Size(1280, 720), new Size(2560, 1440) }));
            Assert.Equal(new[] { ResolutionSize._1080P, ResolutionSize._2K, ResolutionSize._4K, ResolutionSize._720P, ResolutionSize._360P },
                WallpaperResolutionSelector.GetCandidateOrder(ResolutionSize._1080P));
        }

        [Fact]
        public void OnlineConfigPicksTheIndexOfTheWallpaperType()
        {
            var config = JsonConvert.DeserializeObject<WallpaperOnlineConfig>("{\"dynamicCategoryIndex\":2}");

            Assert.Equal(2, config.GetCategoryIndex(WallpaperType.Dynamic));
            Assert.Null(config.GetCategoryIndex(WallpaperType.Static));
            Assert.Equal(3, config.DefaultDesktopTidyDays);
            Assert.Null(JsonConvert.DeserializeObject<WallpaperOnlineConfig>("{\"defaultDesktopTidyDays\":null}").DefaultDesktopTidyDays);
        }
    }

    public class SkinDataModelTests
    {
        [Fact]
        public void SkinCatalogIsReadFromOneLetterKeys()
        {
            var skins = JsonConvert.DeserializeObject<List<SkinDataModel>>("[{\"n\":\"Blue\",\"k\":\"blue\",\"w\":\"g1\",\"c\":[\"Work\",\"Games\"]}]");

            Assert.Equal("Blue", skins[0].Name);
            Assert.Equal("blue", skins[0].Key);
            Assert.Equal("g1", skins[0].Wallpaper);
            Assert.Equal(new[] { "Work", "Games" }, skins[0].SkinCount);
        }
    }
}
