/*
 * Holds the user's course choice and stores it as indented JSON in a given folder. AllCourses
 * starts true and SelectedCourses starts empty. Load returns null when it cannot read the file,
 * leaving defaults to the caller.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using SyvaTro.CS.Gui;

namespace SyvaTro.VirtualGolfInstaller;

internal partial class Settings : ObservableObject
{
    public static readonly string FileName       = ApplicationInformation.Product + ".config";
    private static readonly JsonSerializer JsonSerializer = new() { Formatting = Formatting.Indented };

    /// <summary>
    /// The toolkit generates the public AllCourses and SelectedCourses properties with change
    /// notification from these fields.
    /// </summary>
    [ObservableProperty] private bool _allCourses = true;
    [ObservableProperty] private string[] _selectedCourses = Array.Empty<string>();

    public static Settings? Load(string folder)
    {
        try
        {
            var file = Path.Combine(folder, FileName);
            return JsonSerializer.ReadFromFile<Settings>(file);
        }
        catch
        {
            // Any failure, a missing file included, yields null.
            return null;
        }
    }

    /// <summary>
    /// Unlike Load, exceptions from writing reach the caller.
    /// </summary>
    public void Save(string folder) => JsonSerializer.WriteToFile(Path.Combine(folder, FileName), this);
}
