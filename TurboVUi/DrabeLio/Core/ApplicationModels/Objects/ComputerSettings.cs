using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ValneTia.ObjectMapping.ImmutableObjects;
using ValneTia.Logging;

namespace DrabeLio.Core.ApplicationModels.Objects {
  /// <summary>
  /// Contains imortant client settings. JobInfo contains this object, so equality comparison
  /// for that object is done by this object.
  /// </summary>
  public class ComputerSettings {
    private string mac;

    /// <summary>
    /// This constructor is required by the serializer
    /// </summary>
    protected ComputerSettings() {
    }

    /// <summary>
    /// Time that the client logged in
    /// </summary>
    public DateTime LoginTime { get; private set; }
    /// <summary>
    /// Name of the computer
    /// </summary>
    public string ComputerName { get; private set; }
    /// <summary>
    /// User that logged in on that computer
    /// </summary>
    public string ComputerUser { get; private set; }
    /// <summary>
    /// Computer MacAddress
    /// </summary>
    public string MacAddress {
      get {
        return mac;
      }
      private set {
        // Colons are removed only for the hex check, and the value is stored unchanged. A null
        // value throws here, before the check.
        string formattedMac = value.Replace(":", "");
        if (!string.IsNullOrEmpty(formattedMac)) {
          try {
            // Any non-empty value that is not hex, or is longer than 16 hex digits, is rejected
            // with an ArgumentException.
            Convert.ToUInt64(formattedMac, 16);
          }
          catch (Exception E) {
            Logger.Exception(E);
            Logger.Debug(
              "ComputerSettings.MacAddress() Convert.ToUInt64 Exception: " + E.Message);
            throw new ArgumentException("Mac address format");
          }
        }
        mac = value;
      }
    }
    /// <summary>
    /// Client Ip addresses
    /// </summary>
    public ReadOnlyCollection<string> IpAddresses { get; private set; }

    /// <summary>
    /// Converts this object to a string representation
    /// </summary>
    /// <returns></returns>
    public virtual string GetToolTipText() {
      string temp = "";
      temp = temp + "Login time: " + LoginTime.ToLocalTime().ToShortDateString() + " " +
             LoginTime.ToLocalTime().ToLongTimeString() + "\n";
      temp = temp + "Computer User: " + ComputerUser + "\n";
      temp = temp + "Computer Name: " + ComputerName + "\n";

      // Throws if IpAddresses is null.
      foreach (string ip in IpAddresses) {
        temp = temp + ip + "\n";
      }

      return temp;
    }

    /// <summary>
    /// Used to build a ComputerSettings object
    /// </summary>
    public class Builder : ImmutableObjectBuilder<ComputerSettings> {
      /// <summary>
      /// Initializes a new Builder object
      /// </summary>
      public Builder() {
        IpAddresses = new List<string>();
        // The default has five octets, which is still valid hex after the colons are removed.
        MacAddress = "00:00:00:00:00";
        ComputerUser = "";
        ComputerName = "";
        LoginTime = DateTime.Now;
      }

      /// <summary>
      /// Time that the client logged in
      /// </summary>
      public DateTime LoginTime { get; set; }

      /// <summary>
      /// Name of the computer
      /// </summary>
      public string ComputerName { get; set; }

      /// <summary>
      /// User that logged in on that computer
      /// </summary>
      public string ComputerUser { get; set; }

      /// <summary>
      /// Computer MacAddress
      /// </summary>
      public string MacAddress {
        get {
          return macAddress;
        }
        set {
          macAddress = value;
        }
      }

      /// <summary>
      /// Client Ip addresses
      /// </summary>
      public List<string> IpAddresses { get; set; }

      private string macAddress;
    }
  }
}
