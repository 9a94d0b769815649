/*
 * Holds the small data types for workout categories: an XML snapshot of a category with its
 * workout ids, the live pairing of a category with its workout list, and the request and result of
 * a workout import. The snapshot stores ids rather than workouts, so loading has to resolve them
 * again.
 */
using alroVel.Category;
using alroVel.User;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Workout
{
    [XmlRoot("WorkoutCategory")]
    public class dravivioCategoryWorkoutsSerializable
    {
        public dravivioCategoryWorkoutsSerializable(dravivioCategoryWorkouts categoryWorkouts)
        {
            Preconditions.CheckArgumentNotNull(categoryWorkouts);

            this.Category = categoryWorkouts.Category;
            // Ids are sorted ascending, so the same set of workouts always serializes the same
            // way.
            this.WorkoutIds = categoryWorkouts.Workouts.Select(w => w.Id).OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor when reading the file.
        /// </summary>
        public dravivioCategoryWorkoutsSerializable() { }

        public dravivioCategory Category { get; set; }

        [XmlIgnore]
        public int[] WorkoutIds { get; set; }

        /// <summary>
        /// The ids are stored in XML as one string joined with ";" and parsed back with the same
        /// separator. The int array itself is XmlIgnore.
        /// </summary>
        [XmlElement("WorkoutIds")]
        public string WorkoutIdsString
        {
            get { return ArrayToStringHelper.JoinInts(";", WorkoutIds); }
            set { WorkoutIds = ArrayToStringHelper.ParseInts(";", value); }
        }
    }

    public class dravivioCategoryWorkouts
    {
        public const int ID_POPULAR = 1;
        public const int ID_CREATED = 2;
        public const int ID_FAVOURITES = 3;
        public const int ID_TRAINING_PEAKS = 11;

        /// <summary>
        /// The workout list is keyed by the category's id and shares the given cache. A null
        /// category fails the argument check.
        /// </summary>
        public dravivioCategoryWorkouts(dravivioCategory category, dravivioUser owner, dravivioWorkoutCache workoutCache)
        {
            Preconditions.CheckArgumentNotNull(category, "category");

            this.Category = category;
            this.Workouts = new dravivioWorkoutList(owner, category.Id, workoutCache);
        }

        public dravivioCategory Category { get; set; }

        public dravivioWorkoutList Workouts { get; private set; }
    }

    public class dravivioWorkoutImportRequest
    {
        public string FileName { get; set; }

        public string Content { get; set; }
    }

    public class dravivioWorkoutImportResult
    {
        public dravivioWorkout Workout { get; set; }

        public bool IsNew { get; set; }
    }
}
