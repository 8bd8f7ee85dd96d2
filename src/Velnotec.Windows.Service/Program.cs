/*
 * Runs either as a one-shot idle probe or as a Windows service hosting ASP.NET Core. With the
 * first argument "idle", the process exits at once, and its exit code carries the seconds since
 * the last session interaction. Otherwise it registers singletons for the encrypted configuration
 * store, protection, crypto, the hub API and the OAuth client. It adds WindowsBackgroundService as
 * the hosted worker, serves controllers on a loopback port, and writes each session switch event
 * to the console as JSON.
 */
using Velnotec.Windows.Service.Models;
using Velnotec.Windows.Service.Services;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Win32;
using System.Text.Json;

namespace Velnotec.Windows.Service;

public class Program
{
    public static async Task Main(string[] args)
    {
        if (args.Length > 0)
        {
            if (args[0] == "idle")
            {
                // The exit code is the idle time cast to int, so fractions are dropped: 12.9
                // seconds exits with 12.
                Environment.Exit((int)WindowsProtectionService.GetLastInteractionWithSession().TotalSeconds);
                return;
            }
        }

        SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

        // Under the service manager the content root is pinned to the executable's folder;
        // otherwise the default content root is used.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : default
        });

        builder.Host.UseWindowsService(options =>
        {
            options.ServiceName = "Velnotec";
        });



        builder.Services.AddControllers();


        builder.Services.AddSingleton(sp =>
        {
            return new DataFilesService<Configuration>("velnotec.dat");
        });

        builder.Services.AddSingleton<WindowsProtectionService>();
        builder.Services.AddSingleton<CryptoService>();

        builder.Services.AddSingleton<ApiService>();
        builder.Services.AddSingleton(sp =>
        {
            return new OAuthRopc(sp.GetRequiredService<DataFilesService<Configuration>>(), Environment.GetEnvironmentVariable("VELNOTEC_TOKEN_URL") ?? "https://login.devicelock.example/devicelock.onmicrosoft.com/oauth2/v2.0/token?p=b2c_1_ropc", "openid offline_access <api-app-id>", "<api-app-id>", "");
        });
        builder.Services.AddHostedService<WindowsBackgroundService>();
        builder.Host.ConfigureLogging((context, logging) =>
        {
            logging.AddConfiguration(context.Configuration.GetSection("Logging"));
        });
        var app = builder.Build();

        app.MapControllers();

        // Binding to localhost keeps the controller endpoints reachable only from this machine.
        await app.RunAsync("http://localhost:52213");

    }

    private static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        Console.WriteLine(JsonSerializer.Serialize(e));
    }
}
