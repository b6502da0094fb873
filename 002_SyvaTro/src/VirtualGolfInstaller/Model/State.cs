/*
 * Run states; Stopped, the first member, is the enum's default value.
 */
namespace SyvaTro.VirtualGolfInstaller.Model;

enum State
{
    Stopped,
    Validating,
    Downloading,
    Cloning,
    Installing,
    Updating,
    Stopping
}
