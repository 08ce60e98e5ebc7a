using System;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class FeedbackServiceTests
    {
        [Fact]
        public async Task AFailedSendIsAResultNotAnException()
        {
            // The send is expected to fail here. The failure must come back as a result carrying a
            // message, not as an exception.
            var unreachable = await FeedbackService.SendAsync("feedback", "none", "Le scan reste bloqué à 40 %", null, false, 0, "");
            Assert.False(unreachable.Success);
            Assert.False(string.IsNullOrEmpty(unreachable.ErrorMessage));

            // A missing attachment is reported as "Image illisible" in the result.
            var missingImage = await FeedbackService.SendAsync("feedback", "none", "Capture jointe", "/nonexistent/capture.png", false, 0, "");
            Assert.False(missingImage.Success);
            Assert.StartsWith("Image illisible", missingImage.ErrorMessage);
        }

        [Fact]
        public void JsonStringIsReadBackByAJsonParser()
        {
            string s = "say \"hi\" C:\\Users\\x\n\r\t\u0001\u001f é";
            // Quotes, backslashes, control characters and accented letters must survive a round
            // trip through a standard JSON parser.
            Assert.Equal(s, new JavaScriptSerializer().Deserialize<string>(FeedbackService.JsonString(s)));
            // Null becomes the unquoted JSON literal null.
            Assert.Equal("null", FeedbackService.JsonString(null));
        }
    }
}
