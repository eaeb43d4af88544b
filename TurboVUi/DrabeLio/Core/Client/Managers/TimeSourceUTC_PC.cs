/*
 * Reference clock returning the local machine's current time in UTC.
 */
using System;

namespace DrabeLio.Core.Client.Managers {

  public class TimeSourceUTC_PC : ITimeSource {
    public DateTime DateTime {
      get {
        return DateTime.UtcNow;
      }
    }
  }
}
