/*
 * Three connection phases declared in order: idle, connecting, then connected.
 */
namespace TurboVUiForms {
    public enum ConnectionState { Idle,Connecting,Connected}
}
