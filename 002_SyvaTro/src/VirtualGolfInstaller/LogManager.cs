/*
 * Builds one shared logger factory the first time any member is touched, and every class logger in
 * the app comes from it. Categories starting with Microsoft or System pass only warnings and
 * above, while this app's namespace passes Trace in debug builds and Debug otherwise. Records go
 * both to the debugger output and to an NLog file named after the product under the Logs folder of
 * the default path. That file rolls daily and keeps at most ten archives.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using NLog.Targets;
using SyvaTro.CS.Gui;

namespace SyvaTro.VirtualGolfInstaller;

internal static class LogManager
{
    public static readonly ILoggerFactory Factory;

    public static readonly string LogPath;

    /// <summary>
    /// Creates a logger for the declaring type of the caller
    /// </summary>
    /// <returns>A logger for the current stack frame caller</returns>
    public static ILogger GetCurrentClassLogger()
    {
        // Frame 0 is this method and frame 1 is its caller. When the call sits in a static field
        // initializer, the caller is that type's static constructor, so DeclaringType is the class
        // being set up. If any link in the chain is null, the category becomes empty.
        var callingType = new StackTrace().GetFrame(1)?.GetMethod()?.DeclaringType?.FullName;
        return Factory.CreateLogger(callingType ?? "");
    }

    /// <summary>
    /// Runs once, before Factory or LogPath is first read, so all loggers write through the same
    /// file target.
    /// </summary>
    static LogManager()
    {
        var logFile = ApplicationInformation.Product + ".log";
        LogPath     = Path.Combine(ApplicationInformation.DefaultTpsPath, "Logs", logFile);

        Factory = Microsoft.Extensions.Logging.LoggerFactory.Create(builder =>
                                                               {
                                                                   // These filters match by category prefix and apply
                                                                   // to every provider added below, the file included.
                                                                   builder.AddFilter("Microsoft",    LogLevel.Warning)
                                                                          .AddFilter("System",       LogLevel.Warning)
                                                                          .AddFilter("SyvaTro.VirtualGolfInstaller", ApplicationInformation.IsDebugBuild ? LogLevel.Trace : LogLevel.Debug)
                                                                          .AddDebug()
                                                                          .AddNLog(provider =>
                                                                                   {
                                                                                       var loggingConfiguration = new NLog.Config.LoggingConfiguration();
                                                                                       // Turns "X.log" into "X.{#}.log"; NLog replaces {#}
                                                                                       // with the archive number, giving for example
                                                                                       // "X.1.log" beside the log.
                                                                                       var archive              = Path.ChangeExtension(LogPath, ".{#}.log");

                                                                                       var layout =
                                                                                           @"${longdate}|${threadid}|${level:uppercase=true}|${logger}|${message}|${exception:format=Type,Message,StackTrace:separator=|}";

                                                                                       // Rolling numbering gives the newest archive the
                                                                                       // lowest number, and MaxArchiveFiles drops anything
                                                                                       // past ten. KeepFileOpen holds the handle between
                                                                                       // writes.
                                                                                       var fileTarget = new FileTarget
                                                                                                        {
                                                                                                            FileName = LogPath, Layout = layout, ArchiveFileName = archive, ArchiveFileKind = FilePathKind.Absolute,
                                                                                                            ArchiveEvery = FileArchivePeriod.Day, ArchiveNumbering = ArchiveNumberingMode.Rolling, KeepFileOpen = true, MaxArchiveFiles = 10
                                                                                                        };

                                                                                       loggingConfiguration.AddTarget("file", fileTarget);
                                                                                       // The NLog rule passes every level, so the factory
                                                                                       // filters above alone decide what reaches the file.
                                                                                       loggingConfiguration.LoggingRules.Add(new NLog.Config.LoggingRule("*", global::NLog.LogLevel.Trace, fileTarget));

                                                                                       return new NLog.LogFactory(loggingConfiguration);
                                                                                   });
                                                               });
    }
}
