/*
 * Delegate type for display changes, passing the ClientDisplayManager instance.
 */
namespace DrabeLio.Core.Client.Managers
{
    public delegate void ClientDisplayChangedHandler(ClientDisplayManager displayManager);
}
