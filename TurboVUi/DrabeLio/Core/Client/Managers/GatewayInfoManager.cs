/*
 * Delegate types reporting a new gateway name or radio FirmwareVersion, with sender.
 */
using TurboVUi;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void GatewayNameChanged(object sender, string gwName);
    public delegate void GatewayRadioVersionChanged(object sender, FirmwareVersion radioVersion);
}
