using System.Globalization;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using Xunit;

namespace Quarivan.Tests
{
    public class CurriculaTests
    {
        [Fact]
        public void LanguageOfInstructionFollowsTheDeviceAndKeepsTheLastCoursePerLanguage()
        {
            TestData.NewFolder();
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
                Assert.Equal(TaughtIn.Spanish, new CurriculaService().GeUserSettings().TaughtIn);

                TestData.NewFolder();
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal(TaughtIn.English, new CurriculaService().GeUserSettings().TaughtIn);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }

            var service = new CurriculaService();
            service.SetTaughtIn(TaughtIn.Spanish);
            service.SetLastCourse(new Course(TargetLanguage.French, TaughtIn.Spanish));
            service.SetLastCourse(new Course(TargetLanguage.Italian, TaughtIn.English));

            // a new service reads what the last one stored
            var settings = new CurriculaService().GeUserSettings();
            Assert.Equal(TaughtIn.Spanish, settings.TaughtIn);
            Assert.Equal(new Course(TargetLanguage.French, TaughtIn.Spanish).Id, settings.LastSpanishCourseId);
            Assert.Equal(new Course(TargetLanguage.Italian, TaughtIn.English).Id, settings.LastEnglishCourseId);
        }
    }
}
