/*
 * Installs versioned packages in two phases: Stage fetches an archive by download or file copy,
 * checks its SHA-256 and size, and unpacks it into staging/<identifier>/<version>. Install, or a
 * subclass, then exposes a staged version by creating directory and file links under the runtime
 * path. Every link create, resolve and delete goes through the shared static FileSystem, and moves
 * and deletes are retried on IO errors. On Windows, RegisterForUninstall and the uninstall methods
 * add or remove a per-user uninstall registry entry keyed by a hash of the install path.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using Mono.Unix;

using Polly;

using SharpCompress.Archives;
using SharpCompress.Common;

using SyvaTro.Api.Data;
using SyvaTro.Api.Range.Abstractions.Models.License;

using IxtaNia.Install.IO;
using IxtaNia.Install.Logging;

using static System.IO.File;
using static System.IO.Path;

#endregion

namespace IxtaNia.Install
{
	public abstract class Installation
	{
		private static readonly ILog Log = LogProvider.GetCurrentClassLogger();

		/// <summary>
		/// Shared by all instances and the static helpers, so replacing it changes link handling
		/// everywhere in this class.
		/// </summary>
		internal static FileSystem FileSystem = Platform.FileSystem;

		/// <summary>
		/// Unanchored and lowercase only, and it needs a three-part version followed by an
		/// extension; for "abc_1_2_3.zip" the id is "abc" and the version is "1_2_3".
		/// </summary>
		internal static readonly Regex ArchivePattern = new Regex(@"(?<id>[a-z0-9_]+[a-z0-9])[_\.]*?(?<version>\d+[_\.]\d+[_\.]\d+)[a-z_]*?\.[a-z0-9]+");
		/// <summary>
		/// Same as ArchivePattern but without the extension, so it can also match directory names;
		/// GetResource falls back to it.
		/// </summary>
		internal static readonly Regex CoursePattern = new Regex(@"(?<id>[a-z0-9_]+[a-z0-9])[_\.]*?(?<version>\d+[_\.]\d+[_\.]\d+)[a-z_]*?");

		private bool _isInitialized;

		/// <summary>
		/// RegisterForUninstall treats a null result as nothing installed, and UnInstall compares
		/// its Version with the staged one.
		/// </summary>
		public abstract InstalledResource GetExecutable();

		public string InstallPath { get; }

		public string RuntimePath { get; }

		public string ExecutablePath => Combine(RuntimePath, ExecutableFileName);

		protected string StagingPath { get; }

		public InstallationConfig Config { get; }

		protected string ExecutableFileName => Config.ExecutableName;

		/// <summary>
		/// Staging always lives under InstallPath, while RuntimePath, where the links are created,
		/// defaults to InstallPath.
		/// </summary>
		protected Installation(InstallationConfig config, string installPath = null, string runtimePath = null)
		{
			Config = config;
			InstallPath = installPath ?? config.DefaultInstallPath;
			StagingPath = Combine(InstallPath, "staging");
			RuntimePath = runtimePath ?? InstallPath;
		}

		private void EnsureInitialized()
		{
			if (_isInitialized)
				return;

			// Called only from Stage here, so the folders exist before any package is written.
			Initialize();

			_isInitialized = true;
		}

		protected virtual void Initialize()
		{
			if (!Directory.Exists(InstallPath))
				Directory.CreateDirectory(InstallPath);

			var stagingInfo = new DirectoryInfo(StagingPath);

			if (!stagingInfo.Exists)
			{
				stagingInfo.Create();
				// Refresh clears the state that DirectoryInfo cached before creation, so the read
				// inside the |= below sees the new directory's real attributes.
				stagingInfo.Refresh();
			}

			stagingInfo.Attributes |= FileAttributes.Hidden;
		}

		/// <summary>
		/// Walks staging/&lt;package&gt;/&lt;version&gt;, optionally for a single package name. The
		/// package named Config.ExecutableIdentifier gets the executable type, and any other gets
		/// the first course type, or null when none is configured. Version folders whose names
		/// don't parse as a semantic version, such as extract.tmp, are dropped.
		/// </summary>
		public IReadOnlyList<StagedUpdate> GetStagedUpdates(string identifier = null)
		{
			return SafeEnumerateDirectories(StagingPath)
					.SelectMany(package => SafeEnumerateDirectories(package), (package, version) => new { package, version })
					.Select(c => new { c.version, filename = GetFileName(c.package) })
					.Where(c => (identifier is null || identifier == c.filename))
					.Select(c => new { c.version, type = c.filename.Equals(Config.ExecutableIdentifier) ? Config.ExecutableType : Config.CourseTypes.FirstOrDefault() })
					.Where(c => SemanticVersion.TryParse(GetFileName(c.version), out _))
					.Select(c => new StagedUpdate(c.version, c.type))
				.ToArray();
		}

		/// <summary>
		/// Reads the &lt;identifier&gt;/&lt;version&gt; layout from the last two parts of the
		/// link's target; a target ending in staging/abc/1.2.3 gives id "abc" and version "1.2.3".
		/// Returns null when the link or its target is missing.
		/// </summary>
		protected InstalledResource GetInstalledVersion(string link)
		{
			var directory = FileSystem.GetLinkedDirectoryTarget(link);
			if (directory is null) return null;

			if (!Directory.Exists(directory)) return null;

			var version = GetFileName(directory);
			var id = GetFileName(GetDirectoryName(directory));

			return new InstalledResource
			{
				Identifier = id,
				Version = version,
				Path = link,
				Size = FileSystem.DirectorySize(link),
				Type = Config.CourseTypes[0],
			};
		}

		/// <summary>
		/// Returns null when neither pattern matches the name. Underscores in the version become
		/// dots, so "1_2_3" yields "1.2.3". A path starting with "/" is marked Linux and any other
		/// is marked Windows. Size is the directory total or the file length.
		/// </summary>
		public static Resource GetResource(string path, string type = null)
		{
			var filename = GetFileName(path);

			var match = ArchivePattern.Match(filename);

			if (!match.Success)
			{
				match = CoursePattern.Match(filename);
				if (!match.Success)
					return null;
			}

			var identifier = match.Groups["id"].Value;

			var version = match.Groups["version"].Value.Replace("_", ".");

			if (string.IsNullOrEmpty(version))
				return null;

			var dotCount = 2 - version.Count(c => c == '.');

			while (dotCount-- > 0)
				version += ".0";

			var resource = new Resource
			{
				Platform = path.StartsWith("/") ? "Linux" : "Windows",
				Identifier = identifier,
				Version = version,
				Url = new Uri(path),
				Size = (Directory.Exists(path) ? FileSystem.DirectorySize(path) : new FileInfo(path).Length),
				Type = type,
			};

			return resource;
		}

		[SuppressMessage("ReSharper", "UseNegatedPatternMatchingWithIsOperator")]
		public async Task<StagedUpdate> Stage(Resource resource, IProgress<StagingProgress> progress = null)
		{
			ResourcePlatform.Verify(resource);

			EnsureInitialized();

			var identifier = resource.Identifier;

			var location = resource.Url;

			var packageStagingPath = Combine(StagingPath, identifier);

			Directory.CreateDirectory(packageStagingPath);

			var packageInstallPath = Combine(packageStagingPath, resource.Version);

			if (Directory.Exists(packageInstallPath))
			{
				Log.Info(packageInstallPath + " already installed");
			}
			else
			{
				string archiveFile = null;

				// Non-file URLs are saved into the package's staging folder under the last segment
				// of the URL path.
				if (!location.IsFile)
				{
					var file = GetFileName(location.AbsolutePath);

					archiveFile = Combine(packageStagingPath, file);

					if (!VerifyFile(archiveFile, resource.Sha256, resource.Size))
					{
						Log.Info($"Downloading {location}");

						try
						{
							var downloadTimeout = TimeSpan.FromSeconds(60);


							// Retries up to five times, half a second apart, only on WebException;
							// a final failure of any kind is wrapped in ApplicationException.
							await Policy
								.Handle<WebException>()
								.WaitAndRetryAsync(5,
									attempt => TimeSpan.FromMilliseconds(500),
									onRetry: (exception, _) => Log.Warn(exception, "Package download failed. Retrying"))
								.ExecuteAsync(async () =>
								{
									using (var wc = new WebClient())
									{
										// This one-shot timer cancels the client after 60 seconds
										// without data; each progress event below pushes the
										// deadline out by another 60 seconds.
										var timeout =
											new Timer(c =>
													{
														Log.Info(
															$"Cancelling download. Waited {downloadTimeout.TotalSeconds:f0} seconds without receiving any data.");
														(c as WebClient)?.CancelAsync();
													},
												wc,
												downloadTimeout,
												Timeout.InfiniteTimeSpan);

										try
										{
											wc.DownloadProgressChanged += (sender, args) =>
											{
												timeout.Change(downloadTimeout, Timeout.InfiniteTimeSpan);
												progress?.Report(new StagingProgress(args.BytesReceived, args.TotalBytesToReceive));
											};

											await wc.DownloadFileTaskAsync(location.AbsoluteUri, archiveFile);
										}
										finally
										{
											timeout?.Dispose();
										}
									}
								});
						}
						catch (Exception e)
						{
							throw new ApplicationException($"Package could not be downloaded: {location}", e);
						}
					}
				}
				else if (location.IsFile)
				{
					var file = GetFileName(location.LocalPath);

					archiveFile = Combine(packageStagingPath, file);

					if (!VerifyFile(archiveFile, resource.Sha256, resource.Size))
					{
						Log.Info($"Copying {location} to {archiveFile}");

						// Copies with overwrite and maps copy progress onto the same
						// StagingProgress shape that download progress uses.
						FileSystem.CopyFile(location.LocalPath, archiveFile, overwrite: true, progress: new DirectProgress<CopyProgress>(args => progress?.Report(new StagingProgress(args.BytesCopied, args.TotalBytesToCopy))));
					}
				}
				else
					throw new ArgumentException($"Package is missing: {location}");

				try
				{
					// A hash or size mismatch stops the install before anything is extracted.
					if (!VerifyFile(archiveFile, resource.Sha256, resource.Size))
						throw new InvalidDataException("Package is corrupt");

					// Extracts into a scratch folder first, so a half-extracted package never sits
					// at the version path.
					var tmp = Combine(packageStagingPath, "extract.tmp");

					if (Directory.Exists(tmp))
						Directory.Delete(tmp, true);

					Log.Info("Extracting to " + tmp);

					using (var archive = ArchiveFactory.Open(archiveFile))
					{
						Directory.CreateDirectory(tmp);

						// Directory entries are skipped because ExtractFullPath recreates folders
						// from each file's path.
						foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
							entry.WriteToDirectory(tmp, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
					}

					// Once extracted, the archive is gone, so staging the same version again
					// depends on the version folder already existing.
					DeleteFile(archiveFile);

					var infos = new DirectoryInfo(tmp).EnumerateFileSystemInfos().ToList();

					// If the archive holds exactly one top-level folder, that folder itself
					// becomes the version folder; otherwise the whole scratch folder is moved.
					string path = (infos.Count == 1 && infos[0] is DirectoryInfo directory) ? directory.FullName : null;

					Log.Info("Moving to " + packageInstallPath);

					if (Directory.Exists(packageInstallPath))
						DeleteDirectory(packageInstallPath);

					if (Directory.Exists(path))
					{
						MoveDirectory(path, packageInstallPath);
						DeleteDirectory(tmp);
					}
					else
						MoveDirectory(tmp, packageInstallPath);

                    // Only for the executable package on Linux, the main file gets the user
                    // execute bit added.
                    if (resource.Type == Config.ExecutableType && RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
					{
						var executablePath = Combine(packageInstallPath, ExecutableFileName);
						Log.Info("Setting executable flag on " + executablePath);

						var executableNode = UnixFileSystemInfo.GetFileSystemEntry(executablePath);
						executableNode.FileAccessPermissions |= FileAccessPermissions.UserExecute;
					}
				}
				catch (Exception e)
				{
					throw new ApplicationException("Failed to install package", e);
				}

				// Reached only after extraction and the move have succeeded.
				WriteAllText(Combine(packageInstallPath, "version.txt"), resource.Version);
			}

			// Reports completion even when the version was already staged and nothing was
			// transferred.
			progress?.Report(new StagingProgress(resource.Size, resource.Size));

			return new StagedUpdate(packageInstallPath, resource.Type);
		}

		public virtual Task<InstalledResource> Install(StagedUpdate stagedUpdate)
		{
			if (stagedUpdate.Type == Config.ExecutableType)
			{
				InstallExecutable(stagedUpdate);
				return Task.FromResult(GetExecutable());
			}

			// Any type other than the executable type throws here.
			throw new NotSupportedException("Unknown resource type " + stagedUpdate.Type);
		}

		/// <summary>
		/// Returns false and changes nothing when the link already points at the staged folder.
		/// Otherwise it deletes the existing directory, waits half a second and then creates the
		/// link.
		/// </summary>
		protected static async Task<bool> InstallLink(string link, StagedUpdate stagedUpdate)
		{
			var current = FileSystem.GetLinkedDirectoryTarget(link);

			if (current == stagedUpdate.Path)
				return false;

			if (Directory.Exists(link))
				DeleteDirectory(link);

			await Task.Delay(500);

			FileSystem.CreateLinkedDirectory(link, stagedUpdate.Path, true);

			return true;
		}

		/// <summary>
		/// Mirrors only the staged folder's top level into RuntimePath. Each subfolder becomes a
		/// directory link, replaced only when its target differs, and each file becomes a file link
		/// that is recreated every time.
		/// </summary>
		protected virtual void InstallExecutable(StagedUpdate stagedUpdate)
		{
			foreach (var directory in SafeEnumerateDirectories(stagedUpdate.Path, false))
			{
				var installPath = Combine(RuntimePath, GetFileName(directory));

				if (FileSystem.GetLinkedDirectoryTarget(installPath) != directory)
				{
					if (Directory.Exists(installPath))
						DeleteDirectory(installPath);

					FileSystem.CreateLinkedDirectory(installPath, directory, true);
				}
			}

			foreach (var file in Directory.GetFiles(stagedUpdate.Path))
			{
				var installPath = Combine(RuntimePath, GetFileName(file));

				FileSystem.CreateLinkedFile(installPath, file, true);
			}
		}

		#region Helpers

		/// <summary>
		/// A null sha256 skips the hash check and a size of 0 skips the length check. GetCheckSum
		/// yields uppercase hex, so the expected hash must be uppercase to match.
		/// </summary>
		protected bool VerifyFile(string file, string sha256, long size)
		{
			if (File.Exists(file))
				if (sha256 is null || sha256 == GetCheckSum(file))
					return (size == 0) || (size == new FileInfo(file).Length);

			return false;
		}

		internal static string GetCheckSum(string path, HashAlgorithm algorithm = null)
		{
			using (var stream = File.OpenRead(path))
				return GetCheckSum(stream, algorithm);
		}

		protected static string GetCheckSum(Stream stream, HashAlgorithm algorithm = null)
		{
			algorithm = algorithm ?? SHA256.Create();

			var hash = algorithm.ComputeHash(stream);

			return BitConverter.ToString(hash).Replace("-", "");
		}

		/// <summary>
		/// Returns an empty sequence, not an exception, when the folder is missing.
		/// </summary>
		protected static IEnumerable<string> SafeEnumerateDirectories(string path, bool recurse = false)
		{
			if (!Directory.Exists(path))
				return Array.Empty<string>();

			return Directory.EnumerateDirectories(path, "*.*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		}

		protected static IEnumerable<string> SafeEnumerateDirectories(string path, string searchPattern)
		{
			if (!Directory.Exists(path))
				return Array.Empty<string>();

			return Directory.EnumerateDirectories(path, searchPattern);
		}

		#endregion

		#region UnInstall

		/// <summary>
		/// Formats the 16-byte MD5 of the path's UTF-8 bytes as a braced GUID, so register and
		/// unregister reach the same subkey for the same path string; a path with different letter
		/// case gives a different key.
		/// </summary>
		private static string ComputeKey(string path)
		{
			var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(path));
			var guid = new Guid(hash);

			return guid.ToString("B");
		}

		public void RegisterForUninstall(string uninstallCommand)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return;

			var version = GetExecutable()?.Version;

			if (version is null)
			{
				// With no installed executable version, the entry is removed instead of written.
				UnregisterForUnInstall(InstallPath);
				return;
			}

			// Size in KiB of all files under staging, rounded down; for example, 3,000,000 bytes
			// gives 2929.
			var size = new DirectoryInfo(StagingPath).GetFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length) / 1024;

			using var key = Registry.CurrentUser.CreateSubKey($@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ComputeKey(InstallPath)}");

			key.SetValue("DisplayName", "Contoso " + Config.ProductName);
			key.SetValue("DisplayVersion", version);
			key.SetValue("EstimatedSize", size, RegistryValueKind.DWord);
			key.SetValue("InstallLocation", InstallPath);
			key.SetValue("InstallDate", DateTime.Today.ToString("yyyyMMdd"));
			key.SetValue("NoModify", 1, RegistryValueKind.DWord);
			key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
			key.SetValue("Publisher", "Contoso Ltd.");

			// When no command is passed, any UnInstallString from an earlier registration stays in
			// the key.
			if (!string.IsNullOrWhiteSpace(uninstallCommand))
				key.SetValue("UnInstallString", uninstallCommand);
		}

		private static void UnregisterForUnInstall(string installPath)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				Registry.CurrentUser.DeleteSubKeyTree($@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ComputeKey(installPath)}", false);
		}

		/// <summary>
		/// For the executable type, runtime links are removed only when this staged version is the
		/// installed one, so removing an older staged copy keeps the current links. The staged
		/// folder is then deleted, and its package folder too once it has no subfolders left.
		/// </summary>
		public virtual void UnInstall(StagedUpdate stagedUpdate)
		{
			if (stagedUpdate.Type == Config.ExecutableType)
			{
				var installed = GetExecutable();

				if ((installed?.Version == stagedUpdate.Version))
				{
					foreach (var directory in SafeEnumerateDirectories(stagedUpdate.Path, false))
					{
						var installPath = Combine(RuntimePath, GetFileName(directory));
						FileSystem.DeleteLinkedDirectory(installPath);
					}

					foreach (var file in Directory.EnumerateFiles(stagedUpdate.Path))
					{
						var installPath = Combine(RuntimePath, GetFileName(file));
						try
						{
							// Runtime files that can't be deleted are skipped, so the rest of the
							// uninstall still runs.
							DeleteFile(installPath);
						}
						catch (IOException) {}
					}
				}
			}

			DeleteDirectory(stagedUpdate.Path);

			var parent = GetDirectoryName(stagedUpdate.Path);

			if (SafeEnumerateDirectories(parent).Any() == false)
				DeleteDirectory(parent);
		}

		public void Remove(InstalledResource installed)
		{
			if (installed is null)
				throw new ArgumentNullException(nameof(installed));

			DeleteDirectory(installed.Path);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Retries up to five more times, 250 ms apart, only on IOException or
		/// UnauthorizedAccessException; the last failure propagates.
		/// </summary>
		private static void RetryIfFailed(Action action, string message)
		{
			Policy
				.Handle<IOException>()
				.Or<UnauthorizedAccessException>()
				.WaitAndRetry(5,
					attempt => TimeSpan.FromMilliseconds(250),
					onRetry: (exception, _) => Log.Warn(exception, $"{message} failed. Retrying."))
				.Execute(action);
		}

		protected static void MoveDirectory(string from, string to)
		{
			RetryIfFailed(() => Directory.Move(from, to), "Moving directory");
		}

		protected static void DeleteDirectory(string path)
		{
			// Workaround for Linux bug where an interrupted link directory deletion will leave a differently named
			// directory empty directory (bug converts upper case letters to lower case). In that case, just delete the
			// directory, since it is in fact a link.
			//
			//     1. Create directory  ./Courses/US_Olympic
			//     2. ln -s             ./Courses/US_Olympic ./Courses/tm/US_Olympic
			//     3. rm -r             ./Courses/US_Olympic
			//     4. ^C
			//     5. ls -l             ./Courses/US_Olympic    -> total 0 (empty)
			//     6. rm -rfv           ./Courses/US_Olympic
			//        removed         “./Courses/US_Olympic/”
			//     7. ls -l             ./Courses/US_Olympic    -> total 4.0K (empty again!?)
			//
			RetryIfFailed(() =>
			{
				if (FileSystem.DeleteLinkedDirectory(path))
					return;

				// Reached only when path isn't itself a link: nested links are removed one by one
				// before the recursive delete.
				foreach (var directory in SafeEnumerateDirectories(path, true))
					FileSystem.DeleteLinkedDirectory(directory);

				Directory.Delete(path, true);
			}, "Deleting directory");
		}

		protected static void DeleteFile(string path)
		{
			RetryIfFailed(() => File.Delete(path), "Deleting file");
		}

		/// <summary>
		/// Needs no instance. It unlinks directories under Courses, every directory under staging
		/// at any depth and the root's own subfolders, then deletes the root and unregisters it.
		/// </summary>
		public static void UnInstall(string installPath)
		{
			var courses = Combine(installPath, "Courses");
			var staging = Combine(installPath, "staging");

			foreach (var directory in SafeEnumerateDirectories(courses)
									 .Concat(SafeEnumerateDirectories(staging, true))
									 .Concat(SafeEnumerateDirectories(installPath)))
			{
				FileSystem.DeleteLinkedDirectory(directory);
			}

			DeleteDirectory(installPath);

			UnregisterForUnInstall(installPath);
		}

		#endregion
	}
}
