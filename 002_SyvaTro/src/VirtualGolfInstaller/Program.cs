/*
 * Process entry point. Static setup reads the version, locates the executable and builds a
 * telemetry client from ApplicationInsights.config beside the binaries. Main then logs startup,
 * runs the WPF App until it exits, and flushes telemetry before returning.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging;
using SyvaTro.Api.Data;
using SyvaTro.CS.Gui;

namespace SyvaTro.VirtualGolfInstaller;

internal class Program
{
    /// <summary>
    /// The logger's category comes from the stack frame, so it is named after Program.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

    public static readonly SemanticVersion Version;
    public static readonly FileInfo        Executable;
    public static readonly TelemetryClient Telemetry;

    /// <summary>
    /// This is the folder of the running executable.
    /// </summary>
    public static string Path => Executable.DirectoryName!;

    static Program()
    {
        Version             = SemanticVersion.Parse(ApplicationInformation.ApplicationVersion);
        Executable          = new FileInfo(Environment.ProcessPath!);
        var configurationPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationInsights.config");
        // If the config file is absent, this throws inside the type initializer, so Main never
        // runs.
        var configurationXml  = File.ReadAllText(configurationPath);
        var config            = TelemetryConfiguration.CreateFromConfiguration(configurationXml);
        Telemetry             = new TelemetryClient(config);
        // A fresh GUID per process groups all of one run's telemetry into a single session.
        Telemetry.Context.Session.Id    = Guid.NewGuid().ToString();
        Telemetry.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
    }

    [STAThread]
    private static void Main(string[] args)
    {
        Log.LogInformation("#########################################");
        Log.LogInformation("Application Startup ({configuration}) {version}", ApplicationInformation.Configuration, Version);
        Log.LogInformation(Executable.FullName);

        try
        {
            var app = new App();

            // this loads app.xaml making this app an app
            app.InitializeComponent();

            // this runs the application (app)
            app.Run();

            Log.LogInformation("Application Exit");
            // Flush hands off buffered items, and the one-second pause gives the channel time to
            // send them before the process ends.
            Telemetry.Flush();
            System.Threading.Thread.Sleep(1000);
        }
        catch (Exception e)
        {
            // Exceptions are logged and not rethrown, so the process ends normally after a crash.
            Log.LogError(e, "Application Crash");
        }
    }
}
