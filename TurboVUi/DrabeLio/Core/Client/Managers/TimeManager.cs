/*
 * Reports gateway time by storing how far the gateway clock is from a local reference clock and
 * adding that offset to each reading of the reference. The constructor subscribes to
 * UpdateGatewayTimeMsg at once. Until the first such message arrives, the offset is zero and
 * DateTime returns reference time unchanged.
 */
using System;
using ValneTia.Logging;
using TurboVUi;

namespace DrabeLio.Core.Client.Managers {

  /// <summary>
  /// Takes the gateway time reference and the local time reference to return the gateway
  /// time based on its offset from local time.
  /// </summary>
  public class TimeManager : ITimeSource {

    private TimeSpan gatewayTimeOffset;
    private readonly ITimeSource referenceTimeSource;
    private readonly IConnectionManager connection;

    /// <summary>
    /// Defaults the reference to TimeSourceUTC_PC, so readings follow the machine's UTC clock.
    /// </summary>
    public TimeManager(IConnectionManager connection)
      : this(connection, new TimeSourceUTC_PC()) {
    }

    public TimeManager(IConnectionManager connection, ITimeSource timeSource) {
      if (connection == null)
        throw new ArgumentNullException("connection");
      if (timeSource == null)
        throw new ArgumentNullException("timeSource");

      referenceTimeSource = timeSource;
      this.connection = connection;
      gatewayTimeOffset = TimeSpan.Zero;
      RegisterEvents();
    }

    private void RegisterEvents() {
      connection.RegisterObject<UpdateGatewayTimeMsg>(connection_UpdateGatewayTimeMsg);
    }

    private void UnregisterEvents() {
      connection.UnregisterObject<UpdateGatewayTimeMsg>(connection_UpdateGatewayTimeMsg);
    }

    private void connection_UpdateGatewayTimeMsg(object sender,
      DrabeLio.Core.IO.MessageDispatcher.MessageReceivedArgs<UpdateGatewayTimeMsg> args) {
      UpdateGatewayTimeMsg updateMsg = args.Payload;
      // Example: the gateway sends 12:00:05 while the reference reads 12:00:00, giving +5 s; a
      // later reference reading of 12:10:00 then yields 12:10:05.
      gatewayTimeOffset = updateMsg.dateTime - referenceTimeSource.DateTime;
    }

    public DateTime DateTime {
      get {
        return referenceTimeSource.DateTime.Add(gatewayTimeOffset);
      }
    }
  }
}
