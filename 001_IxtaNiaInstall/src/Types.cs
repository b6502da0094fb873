/*
 * Holds package type names, which Installation compares as plain strings, and the per-product
 * InstallationConfig. The config gives the executable's file name, its staging identifier, its
 * type and which types count as courses.
 */
#region Usings

using System;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;

using SyvaTro.Api.Range.Abstractions.Models.License;

#endregion

namespace IxtaNia.Install
{
	/// <summary>
	/// Description of the package types reported by the license server.
	/// </summary>
	public class ExecutableType
	{
		public const string VirtualGolfIndoor = "Game";

		public const string VirtualGolf2 = "GameV2";

		public const string VirtualGolfRange = "VirtualGolfRange";

		public const string RenderStation = "RenderStation";

		public const string IxtaNia = "IxtaNia";

		public const string PerformanceStudio = "PerformanceStudio";
	}

	public class CourseType
	{
		public const string Course = "Course";

		public const string PracticeCourse = "PracticeCourse";

		public const string PG2Course = "PG2Course";

		public const string PG2PracticeCourse = "PG2PracticeCourse";
	}

	public struct InstallationConfig
	{
		public string ProductName { get; set; }

		public string ExecutableName { get; set; }

		public string ExecutableIdentifier { get; set; }

		public string ExecutableType { get; set; }

		public string[] CourseTypes { get; set; }


		/// <summary>
		/// Linux installs go to /opt/tm/&lt;ProductName&gt;; every other platform uses the common
		/// application data folder, with a vendor folder and the product name beneath it.
		/// </summary>
		public string DefaultInstallPath
		{
			get
			{
				return !RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ?
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso", ProductName) :
					Path.Combine("/opt", "tm", ProductName);
			}
		}

		public static InstallationConfig VirtualGolf2 { get; } = new InstallationConfig
		{
			ProductName = "Virtual Golf 2",
			ExecutableName = "IxtaNia.exe",
			ExecutableIdentifier = "_ixtania",
			ExecutableType = Install.ExecutableType.IxtaNia,
			CourseTypes = new [] { CourseType.PG2Course, CourseType.PG2PracticeCourse },
		};

		/// <summary>
		/// Has no course types, so GetStagedUpdates gives every non-executable package a null type.
		/// </summary>
		public static InstallationConfig PerformanceStudio { get; } = new InstallationConfig
		{
			ProductName = "Contoso Performance Studio",
			ExecutableName = "Contoso Performance Studio.exe",
			ExecutableIdentifier = "_tps",
			ExecutableType = Install.ExecutableType.PerformanceStudio,
			CourseTypes = new string[0],
		};
	}
}
