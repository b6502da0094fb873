/*
 * Categories keying resource lists, such as courses, given to DownloadOperation.
 */
namespace SyvaTro.VirtualGolfInstaller.Model;

enum ResourceType
{
    Ignore,
    Update,
    Engine,
    Practice,
    Game,
    Course
}
