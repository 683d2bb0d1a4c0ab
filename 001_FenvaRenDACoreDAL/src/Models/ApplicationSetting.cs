/*
 * Key/value settings table with static helpers that read, read-or-create and upsert rows. Each
 * call opens and disposes its own context, so every write is saved as soon as the call returns.
 * Keys come from the ApplicationSettingsKeys enum and are stored as the member name, e.g.
 * SelectedCulture as "SelectedCulture", not as its number.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class ApplicationSetting
    {
        [Key]
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class ApplicationSettingUtils
    {
        /// <summary>
        /// Returns null both when no row exists and when the stored Value is null, and it never
        /// creates a row.
        /// </summary>
        public static string Get(ApplicationSettingsKeys key)
        {
            using (var context = new CALREVIODbContext())
            {
                string keyAsString = key.ToString();
                var applicationSetting =
                    context.ApplicationSettings.FirstOrDefault(i => i.Key == keyAsString);
                return applicationSetting == null ? null : applicationSetting.Value;
            }
        }

        /// <summary>
        /// On a miss this inserts defaultValue and returns it, so later Get calls find that row.
        /// When a row already exists, its stored value is returned and defaultValue is ignored.
        /// </summary>
        public static string GetWithDefaultValue(ApplicationSettingsKeys key, string defaultValue)
        {
            using (var context = new CALREVIODbContext())
            {
                string keyAsString = key.ToString();
                var applicationSetting =
                    context.ApplicationSettings.FirstOrDefault(i => i.Key == keyAsString);

                if (applicationSetting == null)
                {
                    applicationSetting = new ApplicationSetting() { Key = keyAsString, Value = defaultValue };
                    context.ApplicationSettings.Add(applicationSetting);
                    context.SaveChanges();
                }

                return applicationSetting.Value;
            }
        }

        /// <summary>
        /// Upsert: updates the tracked row if it is found, otherwise adds a new one; the single
        /// SaveChanges commits either case.
        /// </summary>
        public static void Set(ApplicationSettingsKeys key, string value)
        {
            using (var context = new CALREVIODbContext())
            {
                string keyAsString = key.ToString();
                var applicationSetting =
                    context.ApplicationSettings.FirstOrDefault(i => i.Key == keyAsString);

                if (applicationSetting == null)
                {
                    context.ApplicationSettings.Add(new ApplicationSetting() { Key = keyAsString, Value = value });
                }
                else
                {
                    applicationSetting.Value = value;
                }
                context.SaveChanges();
            }
        }
    }

    /// <summary>
    /// Lookups use ToString(), so renaming a member leaves rows saved under the old name
    /// unreachable.
    /// </summary>
    public enum ApplicationSettingsKeys
    {
        SelectedCulture = 1,
        ServerDateTime = 2
    };
}
