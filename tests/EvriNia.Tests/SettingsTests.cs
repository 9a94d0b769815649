/*
 * Two settings tests that run against the test app and a temporary file. The first signs a free
 * account in and opens the subscription tab. It checks what the tab offers before and after the
 * test server's store grants premium and a trial and the user is synchronized. The second writes
 * an update version file and reads it through the updater's private parser under a German UI
 * culture. It then checks the chosen description and the part-by-part version comparison.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Tests;
using alroVel.User;
using EvriNia.Settings;
using Xunit;

namespace EvriNia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so these tests share the test data
    /// directory without overlapping.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class SettingsTests
    {
        [Fact]
        public async Task TheSubscriptionTabOffersPremiumAndTheVoucherToAFreeAccountUntilTheServerGivesPremium()
        {
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn("ben");
                var tab = new SubscriptionViewModel(app.Backend.Users);
                tab.Load();

                // Before any grant, the free account sees the buy-premium info and the voucher,
                // and no trial.
                Assert.Equal("Free", tab.SubscriptionStr);
                Assert.Null(tab.SubscriptionExpireDays);
                Assert.True(tab.ShowSubscriptionInfoBuyPremium);
                Assert.True(tab.ShowVoucher);
                Assert.False(tab.ShowTrial);

                // The premium ends an hour short of 30 days, and the assertion below expects "30
                // days". A remaining 29 days and 23 hours therefore counts as 30.
                app.Api.Store.MakePremium(user.Id, DateTime.UtcNow.AddDays(30).AddHours(-1));
                app.Api.Store.GiveTrial(user.Id, "TRIAL", DateTime.UtcNow.AddDays(2));
                // The tab is not reloaded, so its values must follow the user's subscription while
                // it stays loaded.
                Assert.True(await TestApiServer.Synchronize(user));
                Assert.Equal("Premium", tab.SubscriptionStr);
                Assert.Equal("30 days", tab.SubscriptionExpireDays);
                Assert.False(tab.ShowSubscriptionInfoBuyPremium);
                Assert.False(tab.ShowVoucher);
                Assert.Equal("2 days", tab.TrialExpireDays);
                // With both a premium and a trial granted, the main window's title reads Trial.
                Assert.Equal("Trial", SubscriptionViewModel.CreateMainWindowSubscriptionTitle(user.Subscription));
                tab.Unload();
            }
        }

        [Fact]
        public void TheUpdaterReadsTheVersionFileWithTheNotesInTheUsersLanguageAndFindsItNewerPartByPart()
        {
            // A fresh name for each run keeps repeated or parallel runs from reading each other's
            // file.
            string file = Path.Combine(Path.GetTempPath(), "sydenor-version-" + Guid.NewGuid().ToString("N") + ".ver");
            File.WriteAllLines(file, new[]
            {
                "Version: 6.0.10.1",
                "Url: http://127.0.0.1/update_sydenor.exe",
                "Description:",
                "#",
                "Faster start.",
                "#de",
                "Schnellerer Start.",
                "#cs",
                "Rychlejsi start.",
            });
            // The parser should pick the "#de" block of notes. The previous culture is put back in
            // the finally block.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // the updater's own reading of the file it downloaded (CheckForUpdate shows its dialogs with WPF)
                var parse = typeof(Updater.Updater).GetMethod("ParseVersionFile", BindingFlags.NonPublic | BindingFlags.Instance);
                // ParseVersionFile is private, so it is called through reflection on an updater
                // built for a startup check.
                var info = (Updater.VersionFileInfo)parse.Invoke(new Updater.Updater(Updater.UpdateMode.StartupCheck), new object[] { file });

                Assert.True(info.IsComplete);
                Assert.Equal("http://127.0.0.1/update_sydenor.exe", info.Url);
                // Only the lines under "#de" form the description, each ending with a new line.
                // The untagged "#" block and the "#cs" block are skipped.
                Assert.Equal("Schnellerer Start." + Environment.NewLine, info.Description);
                Assert.True(Updater.VersionComparer.Compare(info.Version, "6.0.9.3") > 0);
                Assert.Equal(0, Updater.VersionComparer.Compare(info.Version, "6.0.10.1"));
                // The same four parts followed by a fifth count as newer.
                Assert.True(Updater.VersionComparer.Compare(info.Version, "6.0.10.1.5") < 0);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                File.Delete(file);
            }
        }
    }
}
