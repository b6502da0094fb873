/*
 * Starts the stand-in for the SyvaTro API (see ApiServer) until the process is stopped.
 * Usage: dotnet run --project stubs/SyvaTroApi -- <data folder> <address, such as http://127.0.0.1:5080/>
 */
using SyvaTroApi;

if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: SyvaTroApi <data folder> <address>");
    return 1;
}

using var server = new ApiServer(args[0], args[1]);
Console.WriteLine($"Serving {Path.GetFullPath(args[0])} at {args[1]} - set SYVATRO_API_URL={args[1]} for the installer. Ctrl+C stops.");
await Task.Delay(Timeout.Infinite);
return 0;
