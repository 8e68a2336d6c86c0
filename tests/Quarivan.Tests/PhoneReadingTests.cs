using System.Threading.Tasks;
using Xunit;

namespace Quarivan.Tests
{
    public class PhoneReadingTests
    {
        [Fact]
        public async Task OpeningTheStoryShowsEachWordOverItsTranslation()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);

            phone.Execute("tap ChaptersListView#0 DownloadButton");
            phone.Execute("wait 3");
            phone.Execute("tap ChaptersListView#0 ReadingButton");
            phone.Execute("wait 2");
            var screen = phone.Execute("screen");

            Assert.Contains("ReadingPage \"Villa\"", screen);
            Assert.Contains("TargetLabel \"villa\"", screen);
            Assert.Contains("NativeLabel \"the house\"", screen);
        }
    }
}
