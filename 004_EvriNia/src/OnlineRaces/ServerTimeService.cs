/*
 * Estimates server time by adding an offset from the race manager to the local clock. Until
 * Refresh succeeds, or after it fails, the offset is zero and local time is returned.
 */
using alroVel;
using alroVel.OnlineRace;
using System;
using System.Threading.Tasks;

namespace EvriNia.OnlineRaces
{
  public class ServerTimeService
  {
      private readonly dravivioOnlineRaceManager _manager;

      public ServerTimeService(dravivioOnlineRaceManager manager)
      {
          _manager = manager;
      }

      public TimeSpan TimeOffset { get; private set; }

      public async Task<bool> Refresh()
      {
          try
          {
              TimeOffset = await _manager.GetServerTimeDiff();
          }
          catch (alroVelException)
          {
              TimeOffset = TimeSpan.Zero;
              return false;
          }

          return true;
      }

      public DateTime GetServerTime()
      {
          return DateTime.Now + TimeOffset;
      }
  }
}
