using System;
using System.Linq;
using TurboVUi;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void BeforeRequestToTransmitHandler(IClientCallManager manager);
    public delegate void BeforeTransmittingHandler(IClientCallManager manager);
    public delegate void CreateRecorderFailHandler(IClientCallManager manager);
    public delegate void AfterStopTransmittingHandler(IClientCallManager manager);
    public delegate void AudioInputDeviceUnavailableHandler(IClientCallManager manager);
    public delegate void AudioOutputDeviceUnavailableHandler(IClientCallManager manager);


    /// <summary>
    /// HangTime is a state of its own, separate from both Idle and Receiving.
    /// </summary>
    public enum CallStatus
    {
        Idle,
        Transmitting,
        Receiving,
        HangTime
    }

    /// <summary>
    /// Push-to-talk control. RequestToTransmit returns nothing, so a refusal is reported only
    /// through RequestToTransmitRejected.
    /// </summary>
    public interface IClientCallManager : IDisposable
    {
        event BeforeTransmittingHandler BeforeTransmitting;
        event CreateRecorderFailHandler CreateRecorderFail;
        event CallStatusChangedHandler CallStatusChanged;
        /// <summary>
        /// The handler carries no level; read NormalizedDecibels from the manager when it fires.
        /// </summary>
        event RecordedDecibelsChangeHandler RecordedDecibelsChanged;
        event RequestToTransmitRejectedHandler RequestToTransmitRejected;
        event ReplyToUserChangedHandler ReplyToUserChanged;

        CallStatus CallStatus { get; }
        double Volume { get; set; }
        /// <summary>
        /// Gets the decibel level based on how loud we are talking in a -100 db to 0 db range
        /// </summary>
        double NormalizedDecibels { get; }

        /// <summary>
        /// Request to start intercom transmission.  This is a open mic, and will cancel any existing radio transmit
        /// requests.  This probably should never be called by a client, and should only be called from the radio.
        /// </summary>
        void RequestIntercomTransmission();

        /// <summary>
        /// Request to start transmitting.  If the request to transmit failed, the 'RequestToTransmitRejected' event fires.
        /// </summary>
        void RequestToTransmit(User targetSubscriber);
        /// <summary>
        /// Requests to transmit to the last user this client was talking to.
        /// </summary>
        void RequestToTransmitToLastUser();

        /// <summary>
        /// Stop transmission
        /// </summary>
        void StopTransmitting();

        /// <summary>
        /// This is the last user we were talking to, use for logic to see if I should give the end user
        /// the ability to reply.
        /// </summary>
        User LastUser { get; }
    }

    /// <summary>
    /// Records which side started the call: the radio or a PC client.
    /// </summary>
    public enum CallType
    {
        FromRadio,
        FromPC
    }

    /// <summary>
    /// Carries both ends of the call with the new status, so handlers need not read back LastUser.
    /// </summary>
    public delegate void CallStatusChangedHandler(IClientCallManager manager, User fromUser, User toUser, CallStatus status);
    public delegate void AudioGoHandler(IClientCallManager manager);
    public delegate void AudioStopHandler(IClientCallManager manager);
    public delegate void RecordedDecibelsChangeHandler(IClientCallManager manager);
    public delegate void ReplyToUserChangedHandler(IClientCallManager manager, User replyToUser);
    /// <summary>
    /// Only the manager is passed, so no rejection reason reaches the handler.
    /// </summary>
    public delegate void RequestToTransmitRejectedHandler(IClientCallManager manager);
}
