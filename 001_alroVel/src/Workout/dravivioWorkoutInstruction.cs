/*
 * Timed text instruction within a workout, holding its text, its offset from the start and its
 * display length. Every setter raises a change notification. The factory fills it from the
 * "timefromstart" and "showtime" keys, and the workout's UpdateFromObject matches instructions by
 * position.
 */
namespace alroVel.Workout
{
    public class dravivioWorkoutInstruction : dravivioPropertyChangeNotificator
    {
        int _id;
        float _timeFromStart;
        float _showTime;
        string _text;

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged("Text"); }
        }

        public float ShowTimeDuration
        {
            get { return _showTime; }
            set { _showTime = value; OnPropertyChanged("ShowTimeDuration"); }
        }

        public float TimeFromStart
        {
            get { return _timeFromStart; }
            set { _timeFromStart = value; OnPropertyChanged("TimeFromStart"); }
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("ID"); }
        }

    }
}
