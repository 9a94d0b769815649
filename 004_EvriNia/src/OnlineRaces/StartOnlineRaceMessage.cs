/*
 * Carries no data; PretrainingViewModel starts the race when it receives one.
 */
using alroVel.Activity;
using alroVel.OnlineRace;

namespace EvriNia.OnlineRaces
{
  public class StartOnlineRaceMessage
  {
  }
}
