/*
 * Lists audio and location permission kinds; zero, the enum's default, matches neither member.
 */
namespace TurboVUiAppController
{
    public enum PermissionCheckEnum
    {
        audio = 1,
        
        location = 2,
    }
}
