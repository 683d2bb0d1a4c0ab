/*
 * Checks the settings store on a fresh database from TestDatabase.Create: a missing key reads as
 * null, a second Set replaces the first, and a default is written only when nothing is stored.
 */
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using System.Linq;
using Xunit;

namespace FenvaRen.Tests
{
    public class ApplicationSettingUtilsTests
    {
        [DatabaseFact]
        public void SettingIsSavedReadAndOverwritten()
        {
            TestDatabase.Create();

            Assert.Null(ApplicationSettingUtils.Get(ApplicationSettingsKeys.SelectedCulture));

            ApplicationSettingUtils.Set(ApplicationSettingsKeys.SelectedCulture, "en-US");
            // Two writes to one key must leave a single row, which the ApplicationSettings count
            // below checks.
            ApplicationSettingUtils.Set(ApplicationSettingsKeys.SelectedCulture, "hr-HR");

            Assert.Equal("hr-HR", ApplicationSettingUtils.Get(ApplicationSettingsKeys.SelectedCulture));
            using (var context = new CALREVIODbContext())
            {
                Assert.Equal(1, context.ApplicationSettings.Count());
                // Create stamps AppSettings with the configured databaseVersion, so this expects
                // that setting to be 1.
                Assert.Equal(1, context.AppSettings.Single().DatabaseVersion);
            }
        }

        [DatabaseFact]
        public void DefaultValueIsStoredOnlyWhenTheSettingIsMissing()
        {
            TestDatabase.Create();

            Assert.Equal("en-US", ApplicationSettingUtils.GetWithDefaultValue(ApplicationSettingsKeys.SelectedCulture, "en-US"));
            Assert.Equal("en-US", ApplicationSettingUtils.Get(ApplicationSettingsKeys.SelectedCulture));
            // The first call stored "en-US", so the new default "de-DE" is ignored.
            Assert.Equal("en-US", ApplicationSettingUtils.GetWithDefaultValue(ApplicationSettingsKeys.SelectedCulture, "de-DE"));
        }
    }
}
