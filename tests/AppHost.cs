// Starts the app for a test as the phone does (MainApplication, MainActivity) on a new data folder,
// with the servers' stand-in running in this process; a test may seed the database first, for
// example with an activated settings row, since the licence stand-ins always refuse.
using System.Reflection;
using Device;
using Handset;
using Servers;
using solver.mandi.app.ui;
using solver.mandi.shared.Models;
using solver.mandi.shared.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solver.mandi.Tests;

public static class AppHost
{
    // The licence the servers' stand-in has portal data for.
    public const string Licence = "10001";

    static readonly Lazy<ServersStandIn> _servers = new(() =>
    {
        var servers = ServersStandIn.Start();
        servers.UseInThisProcess();
        return servers;
    });

    public static ServersStandIn Servers => _servers.Value;

    public static string DataFolder { get; private set; } = "";

    // The app's database file, as App opens it under the phone's AppDataDirectory.
    public static DatabaseServices Database { get; private set; } = null!;

    // A new phone with an empty app; seed runs on its database before the app starts.
    public static TextScreen Start(Func<DatabaseServices, Task>? seed = null)
    {
        _ = Servers;
        DataFolder = Path.Combine(Path.GetTempPath(), "mandi-test-" + Guid.NewGuid().ToString("N"));
        Database = new DatabaseServices(Path.Combine(Directory.CreateDirectory(Path.Combine(DataFolder, "files")).FullName, "RedAppDBe.db3"));
        seed?.Invoke(Database).GetAwaiter().GetResult();
        return Restart();
    }

    // Starts the app again on the same data folder, as after the phone closed it.
    public static TextScreen Restart()
    {
        typeof(App).GetField("_database", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        App.LicenseNo = App.CompanyName = App.City = App.MobileNumber = App.UserRole = App.MandiApiBaseUrl = null;
        App.isStandAlone = null;
        return TextScreen.Start(DataFolder);
    }

    // Behind the licence: an activated company (standalone, or a PC licence the portal knows).
    public static TextScreen StartActivated(bool standAlone = true, Func<DatabaseServices, Task>? seed = null) =>
        Start(async db =>
        {
            await db.SaveAsync(new SettingsModel
            {
                LicNo = standAlone ? "STANDALONE" : Licence, PartnerCode = "LOCAL", CompanyName = "Test Traders",
                City = "Azadpur", MobileNumber = "9876543210", NatureOfBusiness = "Commission Agent",
                IsActivated = true, IsStandAlone = standAlone, url = ""
            });
            if (seed != null)
                await seed(db);
        });

    public static List<T> All<T>() where T : new() => Database.GetAllAsync<T>().GetAwaiter().GetResult();

    public static T View<T>(TextScreen screen, string name) where T : Element => (T)screen.Find(name);
}
