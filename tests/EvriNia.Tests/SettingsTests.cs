using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Settings;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class SettingsTests
    {
        private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            var end = DateTime.Now.AddSeconds(20);
            T value = get();
            while (!done(value) && DateTime.Now < end)
            {
                Thread.Sleep(50);
                value = get();
            }
            Assert.True(done(value), "timed out, last value " + value);
            return value;
        }

        [Fact]
        public async Task TheSubscriptionTabOffersPremiumAndTheVoucherToAFreeAccountUntilTheServerGivesPremium()
        {
            using (var api = new TestApiServer())
            {
                IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? new EventAggregator() : null;
                var users = new dravivioUserFileBasedManager();
                dravivioUser user = await api.SignIn(users, "ben");
                var tab = new SubscriptionViewModel(users);
                tab.Load();

                Assert.Equal("Free", tab.SubscriptionStr);
                Assert.Null(tab.SubscriptionExpireDays);
                Assert.True(tab.ShowSubscriptionInfoBuyPremium);
                Assert.True(tab.ShowVoucher);
                Assert.False(tab.ShowTrial);

                api.Store.MakePremium(user.Id, DateTime.UtcNow.AddDays(30).AddHours(-1));
                api.Store.GiveTrial(user.Id, "TRIAL", DateTime.UtcNow.AddDays(2));
                Assert.True(await TestApiServer.Synchronize(user));
                Assert.Equal("Premium", tab.SubscriptionStr);
                Assert.Equal("30 days", tab.SubscriptionExpireDays);
                Assert.False(tab.ShowSubscriptionInfoBuyPremium);
                Assert.False(tab.ShowVoucher);
                Assert.Equal("2 days", tab.TrialExpireDays);
                Assert.Equal("Trial", SubscriptionViewModel.CreateMainWindowSubscriptionTitle(user.Subscription));
                tab.Unload();
            }
        }

        [Fact]
        public void TheUpdaterReadsTheVersionFileWithTheNotesInTheUsersLanguageAndFindsItNewerPartByPart()
        {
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
            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // the updater's own reading of the file it downloaded (CheckForUpdate shows its dialogs with WPF)
                var parse = typeof(Updater.Updater).GetMethod("ParseVersionFile", BindingFlags.NonPublic | BindingFlags.Instance);
                var info = (Updater.VersionFileInfo)parse.Invoke(new Updater.Updater(Updater.UpdateMode.StartupCheck), new object[] { file });

                Assert.True(info.IsComplete);
                Assert.Equal("http://127.0.0.1/update_sydenor.exe", info.Url);
                Assert.Equal("Schnellerer Start." + Environment.NewLine, info.Description);
                Assert.True(Updater.VersionComparer.Compare(info.Version, "6.0.9.3") > 0);
                Assert.Equal(0, Updater.VersionComparer.Compare(info.Version, "6.0.10.1"));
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
