using System.Threading.Tasks;

namespace TurboVUiAppController
{
    public enum TVUi_Permission
    {
        TVPERMISSION_READ_EXTERNAL_STORAGE
    }

    /// <summary>
    /// Whether the subscriber menu offers replay of recent audio.
    /// </summary>
    public enum AudioDisplayAvailability
    {
        NoAudioForSubscriber,
        Available
    }

    /// <summary>
    /// Permissions the app asks for beyond the microphone and location, which IDeviceNativeCalls
    /// checks. Reading storage is granted with the install (the manifest declares it), so the answer
    /// comes at once and a caller on the UI thread may wait for it.
    /// </summary>
    public class PermissionHelper
    {
        public Task<bool> RequestAsyncPermission(TVUi_Permission permission, string rationale)
        {
            return Task.FromResult(permission == TVUi_Permission.TVPERMISSION_READ_EXTERNAL_STORAGE);
        }
    }
}
