using System;
using ValneTia.Networking;
using ValneTia.ObjectMapping.ImmutableObjects;
using ValneTia.Logging;

namespace DrabeLio.Core.ApplicationModels.Objects {
  /// <summary>
  /// Contains an EndPoint for connecting to an Endpoint
  /// </summary>
  public class DrabeLioEndpoint {
    private const int DEFAULT_PORT = 48222;

    /// <summary>
    /// This constructor is required by the serializer
    /// </summary>
    protected DrabeLioEndpoint() {
    }

    /// <summary>
    /// Internal IPEndpoint
    /// </summary>
    public IPEndPoint Endpoint { get; private set; }

    /// <summary>
    /// (Overridden) Returns a string representation of the EndPoint object
    /// </summary>
    /// <returns>string</returns>
    public override string ToString() {
      string endpointStr = "";

      if (Endpoint != null) {
        // The default port is left out of the string, so only the address is shown.
        if (Endpoint.Port == DEFAULT_PORT) {
          endpointStr = Endpoint.Address.ToString();
        }
        else {
          endpointStr = IPAddressHelper.CombineAddressAndPort(Endpoint.Address, Endpoint.Port);
        }

        return endpointStr;
      }

      return "Endpoint[undefined]";
    }

    /// <summary>
    /// (Overridden) Checks to see if two endoints are equal
    /// </summary>
    /// <param name="obj">Endpoint object to compare to</param>
    /// <returns>bool</returns>
    public override bool Equals(object obj) {
      bool isEqual = false;
      DrabeLioEndpoint t = obj as DrabeLioEndpoint;
      if (t != null)
        isEqual = IsEqualTo(t);
      return isEqual;
    }

    /// <summary>
    /// Checks to see if this Endpoint is equal to another
    /// </summary>
    /// <param name="otherEndpoint">The Endpoint to compare with this object</param>
    /// <returns>bool</returns>
    public bool IsEqualTo(DrabeLioEndpoint otherEndpoint) {
      bool isEqual = false;
      if (otherEndpoint != null)
        isEqual = Endpoint.Address.ToString() == otherEndpoint.Endpoint.Address.ToString() &&
                  Endpoint.Port == otherEndpoint.Endpoint.Port;
      return isEqual;
    }

    /// <summary>
    /// Used to build a DrabeLioEndpoint
    /// </summary>
    public class Builder : ImmutableObjectBuilder<DrabeLioEndpoint> {
      /// <summary>
      /// Initializes a new Builder object
      /// </summary>
      public Builder()
        : this("0.0.0.0") {
      }

      /// <summary>
      /// Initializes a new Builder object
      /// </summary>
      /// <param name="str">Raw IP part</param>
      public Builder(string str)
        : this(str, DEFAULT_PORT) {
      }

      /// <summary>
      /// Initializes a new Builder object
      /// </summary>
      /// <param name="str">Raw IP string</param>
      /// <param name="defaultPort">Default port number to use in case str doesn't include a
      /// port</param>
      public Builder(string str, int defaultPort) {
        try {
          bool isIpv6 = IPAddressHelper.AddressIsIpv6(str);
          if (isIpv6) {
            if (IPAddressHelper.IsValidIpv6Address(str)) {
              int port = IPAddressHelper.PortPartIpv6(str, defaultPort);
              string ip = IPAddressHelper.AddressPartIpv6(str);
              Endpoint = new IPEndPoint(ip, port);
            }
            else {
              throw new Exception("Invalid IPEndpoint format. (Ipv6)");
            }
          }
          else {
            // The IPv4 check only counts dots: "a.b.c.d" passes. Any failure, including a bad
            // port, surfaces as the single generic exception thrown below.
            string[] ipAndSub = str.Split('.');

            if (ipAndSub.Length != 4)
              throw new Exception("Invalid IPEndpoint format. (Ipv4)");

            string[] hostAndPort = str.Split(':');
            if (hostAndPort.Length == 1) {
              Endpoint = new IPEndPoint(hostAndPort[0], defaultPort);
            }
            else if (hostAndPort.Length == 2) {
              Endpoint = new IPEndPoint(hostAndPort[0], Convert.ToInt32(hostAndPort[1]));
            }
          }
        }
        catch (Exception E) {
          Logger.Exception(E);
          Logger.Debug("DrabeLioEndpoint.Builder() Exception: " + E.Message);
          throw new Exception("Invalid IPEndpoint format");
        }
      }

      /// <summary>
      /// The endpoint parsed from the IP string
      /// </summary>
      public IPEndPoint Endpoint { get; set; }
    }
  }
}
