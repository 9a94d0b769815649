/*
 * One TP WOD list entry: its id, parsed workout, completion flag and FTP value.
 */
namespace alroVel.Workout.Tp
{
    public class dravivioTpWodWorkout
    {
        public long Id { get; set; }

        public dravivioWorkout Workout { get; set; }

        public bool IsCompleted { get; set; }

        public int FTP { get; set; }
    }
}
