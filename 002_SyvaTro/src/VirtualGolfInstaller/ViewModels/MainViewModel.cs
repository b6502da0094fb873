/*
 * Drives a step-by-step installer window in which the user picks one of four operations (download,
 * backup/clone, install, update), a target folder and some options, and then runs the chosen
 * operation. Any change to the folder, course selection or options discards the cached operation
 * objects and calls Validate, which rebuilds only the missing ones and refreshes the summaries
 * shown to the user. Initialize runs asynchronously: it fetches the product layout and sorts the
 * licensed resources into engines, courses, practice, games and update. Start runs the selected
 * operation on a background task and reports progress. Stop cancels the shared token source, and
 * when the task ends the UI thread sets State to Stopped, which re-validates and returns to the
 * first page. Settings are saved whenever one of their properties changes.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using IxtaNia.Install;
using SyvaTro.CS.Gui;
using SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services;
using SyvaTro.Helpers;
using SyvaTro.VirtualGolfInstaller.Download;
using SyvaTro.VirtualGolfInstaller.Model;
using Ookii.Dialogs.Wpf;
using SyvaTro.Api.Data;
using SyvaTro.Api.Range.Abstractions.Models.License;

namespace SyvaTro.VirtualGolfInstaller.ViewModels;

internal partial class MainViewModel : ViewModel
{
	/// <summary>
	/// Identifier of the resource that carries installer updates; Initialize files it under
	/// ResourceType.Update and keeps it out of the engine set.
	/// </summary>
	private const string VgCourseInstallerIdentifier = "_vgcourseinstaller";

	private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Saved back to the path it was loaded from (or the fallback path) on every property change,
	/// through the handler attached in the constructor.
	/// </summary>
	private readonly Settings _settings;
	private readonly IxtaNiaInstallation _installation;

	/// <summary>
	/// Offline image in a subfolder of Location named after the product; null while no location is
	/// set.
	/// </summary>
	private OfflineInstallation? _offline;

	/// <summary>
	/// Backing field that Validate writes directly, so it can finish in Stopped without running the
	/// setter's Stopped branch, which would call Validate again.
	/// </summary>
	private State _state;
	/// <summary>
	/// Created anew by each ExecuteOperation call and cancelled by Stop.
	/// </summary>
	private CancellationTokenSource? _operationTokenSource;

	/// <summary>
	/// 0 is the start page, 1 the details page of the selected operation, 2 the progress page; set
	/// by SelectOperation and the State setter.
	/// </summary>
	[ObservableProperty] private int _page = 0;
	[ObservableProperty] private bool _isInitializing;
	[ObservableProperty] private UpdateOperation? _update;

	/// <summary>
	/// A null operation field means stale; Validate rebuilds it. The download operation depends on
	/// Resources, the course selection and _offline.
	/// </summary>
	private DownloadOperation? _downloadOp;
	[ObservableProperty] private int _courseCount;
	[ObservableProperty] private string? _downloadSummary;
	[ObservableProperty] private InstallationInfo? _downloadResult;

	/// <summary>
	/// Depends on _installation, _offline and CopyOnlyNewestVersions.
	/// </summary>
	private BackupOperation? _backupOp;
	[ObservableProperty] private string? _backupSummary;
	[ObservableProperty] private InstallationInfo? _backupResult;

	/// <summary>
	/// Depends on _offline, _installation and CleanInstall.
	/// </summary>
	private InstallOperation? _installOp;
	[ObservableProperty] private InstallationInfo? _install;
	[ObservableProperty] private string? _installSummary;
	[ObservableProperty] private InstallationInfo? _installResult;

	[ObservableProperty] private string? _installationDescription;
	[ObservableProperty] private string? _calculatedInstallationDescription;
	[ObservableProperty] private string? _offlineDescription;

	[ObservableProperty] private string? _startDescription;
	[ObservableProperty] private string? _estimatedTimeLeft;

	/// <summary>
	/// While an operation runs this holds two entries: overall progress first, then progress of the
	/// current file.
	/// </summary>
	public ObservableCollection<ProgressViewModel> Progress { get; } = new();

	public MainViewModel()
	{
		Title = "SyvaTro Course Installer";

		_installation = new IxtaNiaInstallation(OfflineInstallation.InstallationConfig, null);

		var settingsPath = Program.Path;
		// Settings are looked up next to the program first; if none load there, the default path
		// is tried, and a new Settings is used if that also fails.
		_settings = Settings.Load(settingsPath);

		if (_settings is null)
		{
			settingsPath = ApplicationInformation.DefaultTpsPath;
			_settings = Settings.Load(settingsPath) ?? new Settings();
		}

		// The lambda captures settingsPath after the fallback above, so saves go to whichever path
		// was finally chosen.
		_settings.PropertyChanged += (sender, args) => SaveSettings(settingsPath);

		// The program folder becomes the location only if it is effectively empty or already holds
		// settings.
		if (VerifyLocation(Program.Path))
			Location = Program.Path;

		if (IsInDesignMode)
		{
			Progress.Add(new ProgressViewModel { Title = "Estimated time left: 3h 29min", Speed = "24MB/s", Value = 2, Total = 10 });
			Progress.Add(new ProgressViewModel { Title = "110MB of 600MB", Value = 110, Total = 600 });
		}

		SelectOperationCommand = new RelayCommand<string>(SelectOperation);
		PickLocationCommand = new RelayCommand(() => PickLocation());
		StartCommand = new RelayCommand(Start, () => !IsRunning);
		StopCommand = new RelayCommand(Stop, () => IsRunning);
		InitializeCommand = new RelayCommand(Initialize);

		// Validate runs first so backup and install summaries exist before products load;
		// Initialize is async void and returns to this constructor at its first pending await.
		Validate();
		Initialize();
	}

	private void SaveSettings(string path)
	{
		// A failed save is only logged, so a read-only folder does not break the property change
		// that triggered it.
		try
		{
			_settings.Save(path);
		}
		catch (Exception ex)
		{
			Log.LogWarning(ex, "Failed to save settings to {path}", path);
		}
	}

	private void SelectOperation(string arg)
	{
		// The command parameter must be a numeric string, or int.Parse throws. -1 goes back to the
		// start page; every other value opens the details page, and 0 to 3 are also tracked as
		// page views.
		Operation = int.Parse(arg);

		switch (Operation)
		{
			case -1:
				Page = 0;
				break;
			case 0:
				Page = 1;
				Program.Telemetry.TrackPageView("Download");
				break;
			case 1:
				Page = 1;
				Program.Telemetry.TrackPageView("Backup");
				break;
			case 2:
				Page = 1;
				Program.Telemetry.TrackPageView("Install");
				break;
			case 3:
				Page = 1;
				Program.Telemetry.TrackPageView("Update");
				break;
			default:
				Page = 1;
				break;
		}
	}

	public RelayCommand<string> SelectOperationCommand { get; }
	public RelayCommand PickLocationCommand { get; }
	public RelayCommand StartCommand { get; }
	public RelayCommand StopCommand { get; }
	public RelayCommand InitializeCommand { get; }

	private int _operation = -1;

	public int Operation
	{
		get => _operation;
		set
		{
			if (SetProperty(ref _operation, value))
			{
				// CanStart depends on CurrentOperation, which is chosen by Operation.
				OnPropertyChanged(nameof(CanStart));

				// Choosing download before the products have loaded retries Initialize, for
				// example after an earlier network failure.
				if (value == 0 && Resources is null)
					Initialize();
			}
		}
	}

	private State State
	{
		get => _state;
		set
		{
			if (SetProperty(ref _state, value))
			{
				// An empty property name refreshes every binding, including StopButtonText,
				// StopText and CanStart.
				OnPropertyChanged(string.Empty);
				OnPropertyChanged(nameof(IsRunning));

				switch (value)
				{
					case State.Stopped:
						// Dropping the operations makes Validate rebuild them, so summaries and
						// results reflect what the finished run changed on disk.
						_downloadOp = null;
						_backupOp = null;
						_installOp = null;

						Validate();
						Page = 0;
						break;
					case State.Validating: break;
					case State.Downloading or State.Cloning or State.Installing or State.Updating:
						Program.Telemetry.TrackPageView(State.ToString());
						Page = 2;
						break;
					case State.Stopping:
						Page = 2;
						break;
					default:
						// Any State value without a case here throws.
						throw new ArgumentOutOfRangeException(nameof(value), value, null);
				}
			}
		}
	}

	public bool IsRunning => State != State.Stopped;
	public bool IsStopped => State == State.Stopped;

	private string? _location;

	public string? Location
	{
		get => _location;
		set
		{
			if (!Equals(Location, value))
			{
				_location = value;
				// For example, a location of D:\Images gives an offline image at D:\Images plus
				// the product name.
				_offline = value is null ? null : new OfflineInstallation(Path.Combine(value, ApplicationInformation.Product));

				// All three operations use _offline, so all are discarded when the folder changes.
				_downloadOp = null;
				_backupOp = null;
				_installOp = null;

				Validate();

				OnPropertyChanged(nameof(Location));

				Log.LogInformation("Location changed: {location} - {description}", value, OfflineDescription);
			}
		}
	}

	private async void Initialize()
	{
		// Guards against overlapping runs, since the command can fire again while an earlier call
		// is still awaiting.
		if (IsInitializing) return;

		IsInitializing = true;

		try
		{
			Log.LogInformation("Downloading products");
			var service = await DownloadService.Create();

			var layout = await service.GetLayout();

			var courses = new HashSet<string>();
			var practice = new HashSet<string>();
			var games = new HashSet<string>();

			foreach (var page in layout.Layout.Pages)
			{
				foreach (var grp in page.Groups)
				{
					foreach (var item in grp.Items)
					{
						// Items that are only links carry no resources of their own.
						if (item.Link is not null) continue;

						HashSet<string>? resourceCollection = null;

						switch (item.Type)
						{
							case "Course":
								resourceCollection = courses;
								break;

							// The pond game adds a fixed identifier and leaves resourceCollection
							// null, so the item's own resources are not collected.
							case "CasualGame" when item.SubType is "MagicPondGame":
								games.Add("_magicpond");
								break;

							case "VirtualGolf":
								// SubType decides when present, otherwise Identifier.
								// Closest-to-the-pin items are left out entirely, and other
								// virtual golf items count as games.
								switch (item.SubType ?? item.Identifier)
								{
									case "OnCoursePractice" or "TPRange":
										resourceCollection = practice;
										break;
									case "closesttothepin": break;
									default:
										resourceCollection = games;
										break;
								}

								break;
						}

						if (resourceCollection is null) continue;

						// Items listing resources contribute all of those identifiers; otherwise
						// the item's own identifier is used.
						if (item.Resources is not null)
							resourceCollection.UnionWith(item.Resources.Select(x => x.Identifier));
						else
							resourceCollection.Add(item.Identifier);
					}
				}
			}

			// Engines are whatever is licensed but not claimed by any layout item, minus two fixed
			// identifiers. Example: licensed {A, B, C, _ixtania}, courses {A}, games {B} gives
			// engines {C}.
			var all = layout.LicenseResources.Select(x => x.Identifier).ToHashSet();

			var engines = all
				.Except(courses)
				.Except(games)
				.Except(practice)
				.Except(new[] { "_ixtania", VgCourseInstallerIdentifier })
				.ToHashSet();

			// Titles are trimmed on the resource objects themselves. Each resource is tested in
			// the order Update, Engine, Practice, Game, Course, so an identifier found in both
			// practice and games ends up as Practice. Sorting by identifier keeps each group's
			// array in that order.
			Resources = layout.LicenseResources.OrderBy(x => x.Identifier)
				.Select(x =>
				{
					x.Title = x.Title?.Trim();
					return x;
				})
				.GroupBy(x =>
				{
					if (x.Identifier == VgCourseInstallerIdentifier)
						return ResourceType.Update;

					if (engines.Contains(x.Identifier))
						return ResourceType.Engine;

					if (practice.Contains(x.Identifier))
						return ResourceType.Practice;

					if (games.Contains(x.Identifier))
						return ResourceType.Game;

					if (courses.Contains(x.Identifier))
						return ResourceType.Course;

					return ResourceType.Ignore;
				})
				.ToDictionary(x => x.Key, x => x.ToArray());

			// Resources that fit no category are dropped, so the dictionary holds only groups the
			// operations use.
			Resources.Remove(ResourceType.Ignore);
			// The download operation was built from the old Resources, so it is invalidated.
			_downloadOp = null;

			Log.LogInformation("Products: {products}", Resources.ToDictionary(x => x.Key.ToString(), x => x.Value.Length));

			// The update group is taken out of Resources and wrapped on its own; with no update
			// resource the operation gets an empty array.
			Update = new UpdateOperation(Resources.Remove(ResourceType.Update, out var updates) ? updates : Array.Empty<Resource>());

			try
			{
				// Only tagged identifiers that are also licensed courses are kept, in the order
				// the service returned them. With no course group the indexer throws, which lands
				// in the catch below.
				var taggedCourses = (await service.GetCoursesWithTag("TopGlobal"))
					.Join(Resources[ResourceType.Course], c => c, resource => resource.Identifier, (c, resource) => c)
					.ToArray();

				Log.LogInformation("{count} top courses", taggedCourses.Length);
				TaggedCourses = ($"Top {taggedCourses.Length} global", taggedCourses);
			}
			catch (Exception e)
			{
				Log.LogWarning(e, "Failed to get top courses");
				TaggedCourses = default;
			}

			// Now that Resources exists, this builds the download operation and its summary.
			Validate();
		}
		catch (Exception e)
		{
			// On failure Resources stays null; choosing the download operation again retries.
			Log.LogWarning(e, "Failed to download products");
		}
		finally
		{
			IsInitializing = false;

			// Resources has no notifying setter, so bindings are refreshed here, whether or not
			// loading succeeded.
			OnPropertyChanged(nameof(Resources));
		}
	}

	public Dictionary<ResourceType, Resource[]>? Resources { get; private set; }
	/// <summary>
	/// A label such as "Top 12 global" paired with the matching course identifiers.
	/// </summary>
	public (string Collection, string[] News) TaggedCourses { get; private set; }

	public string[] SelectedCourses
	{
		// Stored in settings, so setting it also triggers a save; ignored by Validate while
		// AllCourses is true.
		get => _settings.SelectedCourses ?? Array.Empty<string>();
		set
		{
			_settings.SelectedCourses = value;
			OnPropertyChanged(nameof(SelectedCourses));

			_downloadOp = null;
			Validate();
		}
	}

	public bool AllCourses
	{
		get => _settings.AllCourses;
		set
		{
			_settings.AllCourses = value;
			OnPropertyChanged(nameof(AllCourses));

			_downloadOp = null;
			Validate();
		}
	}

	private void Validate()
	{
		// Goes through the setter, whose Validating branch leaves the page unchanged.
		State = State.Validating;

		if (Resources is null)
		{
			_downloadOp = null;
			DownloadSummary = DesignModeValueOrNull(nameof(DownloadSummary))!;
			DownloadResult = null;
			// Without products there is nothing to download or update.
			Update = new UpdateOperation(Array.Empty<Resource>());
		}
		else
		{
			// When AllCourses is set, every licensed course identifier is downloaded; otherwise
			// only the saved selection is.
			_downloadOp = _downloadOp ?? new DownloadOperation(Resources, AllCourses
				? Resources.TryGetValue(ResourceType.Course, out var courses) ? courses.Select(x => x.Identifier).ToArray() : Array.Empty<string>()
				: SelectedCourses, _offline);

			CourseCount = Resources.GetValueOrDefault(ResourceType.Course)?.Length ?? 0;
			DownloadSummary = "Total bytes to download " + FileSystem.FormatFileSize(_downloadOp.TotalBytes);
			DownloadResult = _downloadOp.Result;

			// Keeps the update operation built by Initialize and creates one only if it is
			// missing.
			Update = Update ?? new UpdateOperation(Resources.TryGetValue(ResourceType.Update, out var resources) ? resources : Array.Empty<Resource>());
		}

		// Backup and install do not need Resources, so they are built even before the products
		// load.
		_backupOp = _backupOp ?? new BackupOperation(_installation, _offline!, CopyOnlyNewestVersions);
		BackupSummary = "Total bytes to copy " + FileSystem.FormatFileSize(_backupOp.TotalBytes);
		BackupResult = _backupOp.Result;

		_installOp = _installOp ?? new InstallOperation(_offline!, _installation, CleanInstall);
		Install = _installOp.InstallationInfo;
		InstallSummary = "Total bytes to copy " + FileSystem.FormatFileSize(_installOp.TotalBytes);
		InstallResult = _installOp.Result;

		OfflineDescription = _backupOp.OfflineInstallationInfo.ToString();

		_state = State.Stopped;
		// Refreshes every binding after _state was changed without notification.
		OnPropertyChanged(string.Empty);
	}

	private bool _copyOnlyNewestVersions = true;

	public bool CopyOnlyNewestVersions
	{
		get => _copyOnlyNewestVersions;
		set
		{
			if (SetProperty(ref _copyOnlyNewestVersions, value))
			{
				_backupOp = null;
				Validate();
			}
		}
	}

	private bool _cleanInstall;

	public bool CleanInstall
	{
		get => _cleanInstall;
		set
		{
			if (SetProperty(ref _cleanInstall, value))
			{
				_installOp = null;
				Validate();
			}
		}
	}

	/// <summary>
	/// Returns true when the folder exists and, after tolerated entries are ignored, is empty or
	/// holds loadable settings. Tolerated entries are the drive root's System Volume Information,
	/// names starting with the running program's name, the settings file, installer files by name
	/// prefix, and any PDF. Example: a folder holding only this program and a readme.pdf counts as
	/// empty.
	/// </summary>
	private bool VerifyLocation(string path)
	{
		var directory = new DirectoryInfo(path);

		if (!directory.Exists)
			return false;

		var entries = Directory.GetFileSystemEntries(path).ToList();

		if (directory.Root.FullName == directory.FullName)
		{
			// A drive root's FullName already ends with a separator, as in D:\, so plain
			// concatenation forms the full entry path.
			entries.Remove(directory.FullName + @"System Volume Information");
		}

		var appName = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);

		entries.RemoveAll(e => Path.GetFileNameWithoutExtension(e).StartsWith(appName, StringComparison.OrdinalIgnoreCase));
		entries.Remove(Path.Combine(path, Settings.FileName));
		entries.RemoveAll(e => Path.GetFileNameWithoutExtension(e).StartsWith("SyvaTro Performance Studio Installer", StringComparison.OrdinalIgnoreCase));
		entries.RemoveAll(e => Path.GetExtension(e).Equals(".pdf", StringComparison.OrdinalIgnoreCase));

		return entries.Count == 0 || Settings.Load(path) is not null;
	}

	private bool PickLocation()
	{
		string? location = Location;

		while (true)
		{
			// Each round reopens the dialog at the previous choice.
			var dialog = new VistaFolderBrowserDialog { SelectedPath = location };

			Program.Telemetry.TrackPageView("PickLocation");

			if (dialog.ShowDialog() != true)
				return false;

			location = dialog.SelectedPath;

			// If the user picked the product subfolder of an existing image, its parent is used
			// instead.
			if (!VerifyLocation(location) && Path.GetFileName(location) == ApplicationInformation.Product)
				location = Path.GetDirectoryName(location);

			if (!VerifyLocation(location))
			{
				Log.LogInformation("Warning user about location");

				// Yes accepts the folder, No reopens the dialog, and Cancel or closing the box
				// aborts with false.
				switch (MessageBox.Show("The selected folder (" + location + ") does not seem to be empty or contain an existing Virtual Golf image. Are you sure you want to use it anyway?", null, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning))
				{
					case MessageBoxResult.Yes:
						Log.LogInformation("User ignored warning");
						break;
					case MessageBoxResult.No:
						continue;
					default:
						return false;
				}
			}

			Location = location;
			return true;
		}
	}

	/// <summary>
	/// The update operation comes from the Update property, not from a cached field.
	/// </summary>
	private IOperation? CurrentOperation => Operation switch
	{
		0 => _downloadOp,
		1 => _backupOp,
		2 => _installOp,
		3 => Update,
		_ => null
	};

	/// <summary>
	/// Requires no running operation and an operation that exists and reports itself executable.
	/// </summary>
	public bool CanStart => IsStopped && CurrentOperation is { IsExecutable: true };

	public string? StopButtonText => State switch
	{
		State.Downloading => "Pause download",
		State.Cloning or State.Installing or State.Updating => "Stop",
		State.Stopping => "Stopping",
		_ => DesignModeValueOrNull(State.ToString())!
	};

	public string? StopText => State switch
	{
		State.Downloading => "You can safely stop the download at any time and resume it later (or install the already downloaded courses to TPS)",
		State.Cloning => "You can safely stop at any time and continue later",
		State.Installing => "You can safely stop at any time and continue later",
		State.Stopping => "Please wait",
		_ => DesignModeValueOrNull(State.ToString())!
	};

	private void ExecuteOperation(IOperation? operation, State state)
	{
		if (operation is null)
			return;

		// Update runs without a location; every other operation needs an existing folder.
		if (state != State.Updating)
		{
			if (Location is null || !Directory.Exists(Location))
				return;

			// Saving settings into the target folder lets VerifyLocation accept it later through
			// Settings.Load.
			SaveSettings(Location);

			var source = Program.Executable.FullName;

			// Download and clone place a copy of this program in the target as the product
			// executable, replacing it only when the running version is newer. Copy or
			// version-parse failures are only logged and do not stop the operation.
			if (state is State.Downloading or State.Cloning)
			{
				var target = Path.Combine(Location, ApplicationInformation.Product + ".exe");

				try
				{
					if (File.Exists(target))
					{
						var info = SemanticVersion.Parse(FileVersionInfo.GetVersionInfo(target).ProductVersion!);

						if (Program.Version > info)
						{
							Log.LogInformation("Copying version {version} to {location}", Program.Version, target);
							File.Copy(source, target, true);
						}
						else
							Log.LogInformation("Version {version} already in {location}", info, target);
					}
					else
					{
						Log.LogInformation("Copying version {version} to location", Program.Version);
						File.Copy(source, target, true);
					}
				}
				catch (Exception e)
				{
					Log.LogWarning(e, "Failed to copy program to destination folder {location}", target);
				}
			}
		}

		_operationTokenSource = new CancellationTokenSource();

		Progress.Clear();
		var total = new ProgressViewModel { Title = "Estimating time left" };
		var file = new ProgressViewModel();

		Progress.Add(total);
		Progress.Add(file);

		State = state;
		EstimatedTimeLeft = null;

		var speedometer = new Speedometer(30);

		// Starts at the operation's total and shrinks by per-file deltas, so it estimates bytes
		// left across all files.
		long remaining = operation.TotalBytes;
		long previousProgress = 0;

		// These Progress objects are created on the UI thread, so their callbacks are posted there
		// and may update the view models directly.
		var totalProgress = new Progress<OperationProgress>(progress =>
		{
			total.Value = progress.Done;
			total.Total = progress.Total;
		});

		var fileProgress = new Progress<OperationProgress>(progress =>
		{
			// Done of zero marks a new file, so the baseline resets. Example: a file ends at 500,
			// the next reports 0 then 200, giving a delta of 200.
			if (progress.Done == 0)
				previousProgress = 0;
			else
			{
				var dif = progress.Done - previousProgress;
				remaining -= dif;
				previousProgress = progress.Done;

				// The title and speed change only once Measure returns at least 10; until then the
				// title stays "Estimating time left".
				if (speedometer.Measure(dif) >= 10)
				{
					var speed = speedometer.Speed;

					// Example: 600 MB left at 20 MB/s gives 30 seconds, shown as "30 s".
					total.Title = "Estimated time left: " + FormatTime(TimeSpan.FromSeconds(remaining / speed));
					total.Speed = FileSystem.FormatFileSize((long)speed) + "/s";
				}
			}

			file.Title = $"{FileSystem.FormatFileSize(progress.Done)} of {FileSystem.FormatFileSize(progress.Total)}";
			file.Value = progress.Done;
			file.Total = progress.Total;
		});

		// State changed above, so the Stop button re-queries its CanExecute predicate.
		StopCommand.NotifyCanExecuteChanged();

		Log.LogInformation("Starting {operation}", operation.GetType().Name);

		// Fire-and-forget on the thread pool; every exception is handled inside. Once cancellation
		// is requested, any exception counts as a cancel and shows no error box. The final Stopped
		// state is set on the UI thread, which re-validates and returns to page 0.
		_ = Task.Run(async () =>
		{
			try
			{
				await operation.Execute(totalProgress, fileProgress, _operationTokenSource.Token);
				Log.LogInformation("{operation} completed", operation.GetType().Name);
			}
			catch when (_operationTokenSource.IsCancellationRequested)
			{
				Log.LogInformation("{operation} cancelled", operation.GetType().Name);
			}
			catch (Exception e)
			{
				Log.LogError(e, "{operation} failed", operation.GetType().Name);
				await Dispatcher.InvokeAsync(() => MessageBox.Show("An error occurred. Please try again"));
			}

			await Dispatcher.InvokeAsync(() => State = State.Stopped);
		});
	}

	private void Start()
	{
		// Operation values outside 0 to 3 throw.
		switch (Operation)
		{
			case 0:
				ExecuteOperation(_downloadOp, State.Downloading);
				break;
			case 1:
				ExecuteOperation(_backupOp, State.Cloning);
				break;
			case 2:
				ExecuteOperation(_installOp, State.Installing);
				break;
			case 3:
				ExecuteOperation(Update, State.Updating);
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(Operation), Operation, null);
		}
	}

	[PublicAPI]
	public void Stop()
	{
		// Repeated presses while stopping do nothing; the Stopped state arrives only when the
		// background task ends.
		if (State == State.Stopping)
			return;

		Log.LogDebug("Stopping");

		_operationTokenSource?.Cancel();
		State = State.Stopping;
	}

	private string FormatTime(TimeSpan time)
	{
		// Examples: 5400 seconds gives "1 h 30 m", 125 seconds gives "2 m 5 s", and 45 seconds
		// gives "45 s".
		if (time.TotalMinutes > 60)
			return $"{(int)time.TotalHours} h {time.Minutes} m";

		if (time.TotalSeconds > 60)
			return $"{time.Minutes} m {time.Seconds} s";

		return $"{time.Seconds} s";
	}
}
