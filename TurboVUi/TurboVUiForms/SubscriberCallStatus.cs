/*
 * Three call states declared in order: idle, transmitting, then receiving.
 */
namespace TurboVUiForms {
    public enum SubscriberCallStatus {  Idle, Transmitting, Receiving}
}
