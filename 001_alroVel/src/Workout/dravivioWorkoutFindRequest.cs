/*
 * Filter criteria for a workout search. Only WorkoutType has a non-default initial value (All),
 * while the other fields start at zero, false or null.
 */
using alroVel.Api;

namespace alroVel.Workout
{
    public class dravivioWorkoutFindRequest
    {
        public int CategoryId { get; set; }
        
        public dravivioWorkoutType WorkoutType { get; set; } = dravivioWorkoutType.All;
        
        public string Name { get; set; }
        
        public float DurationFrom { get; set; }
        
        public float DurationTo { get; set; }
        
        public float TSSFrom { get; set; }
        
        public float TSSTo { get; set; }
        
        public string CreatorUserName { get; set; }
        
        public bool Video { get; set; }
        
        public int Rating { get; set; }
    }
}
