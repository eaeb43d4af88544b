/*
 * Delegate types for a user's emergency and emergency-state flag changes.
 */
using TurboVUi;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void EmergencyReceivedHandler(User userInEmergency);
    public delegate void EmergencyStateChangedHandler(object sender, bool emergencyState);
}
