/*
 * JSON shape of the AR device-info file, mapping snake_case keys and reusing the activity's nested
 * statistic type.
 */
using Newtonsoft.Json;

namespace alroVel.Activity
{
    public class dravivioArActivityDeviceInfo
    {
        [JsonProperty( "trainer_type" )]
        public string TrainerType { get; set; }

        [JsonProperty( "current_formula" )]
        public bool CurrentFormula { get; set; }

        [JsonProperty( "statistic" )]
        public dravivioActivity.dravivioStatistic Statistic { get; set; }
    }
}
