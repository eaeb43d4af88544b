/*
 * Hardware PTT button settings: a support flag, config mode, button id and name.
 */
namespace ValneTia
{
    public interface IAltPttSources
    {
        bool SupportsHardwarePttButton { get; }
        bool InHardwarePttConfig { get; set; }
        int HardwarePttButtonId { get; set; }
        string HardwarePttButtonName { get; }
    }
}
