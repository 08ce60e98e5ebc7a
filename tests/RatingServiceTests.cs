/*
 * Checks that the rating prompt's "later" choice is stored under HKCU\Software\DiagHub as a date
 * to ask again, and that a rating which cannot be delivered is reported as Failed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using DiagHubv2.Services;
using Microsoft.Win32;
using Xunit;

namespace DiagHubv2.Tests
{
    public class RatingServiceTests
    {
        [Fact]
        public void LaterIsRememberedAsADateToAskAgain()
        {
            RatingService.SetRatingDefer();
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\DiagHub"))
            {
                var until = DateTime.Parse((string)key.GetValue("RatingDeferUntil"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                // The 6 to 8 day window around a one-week deferral absorbs the time between the
                // write and this read.
                Assert.InRange(until - DateTime.UtcNow, TimeSpan.FromDays(6), TimeSpan.FromDays(8));
            }
        }

        [Fact]
        public async Task ARatingThatCannotBeSentIsNotOk()
        {
            // Here no channel can deliver the rating, so the result must be Failed rather than a
            // success.
            Assert.Equal(RatingSendResult.Failed, await RatingService.SubmitRatingWithMinimalChannelAsync(5));
        }
    }
}
