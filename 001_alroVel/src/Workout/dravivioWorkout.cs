/*
 * Represents a workout whose settable properties mostly raise change notifications, and which owns
 * an ordered segment collection and a list of timed instructions. The constructor subscribes to
 * the segment collection's add, change and remove events, so Duration is reset to the sum of
 * segment durations whenever segments are added or removed, or a segment's Duration or Value
 * changes. UpdateFromObject merges another workout into this instance in place: the base fields
 * first, then segments and instructions matched by position. GetResistanceValues derives the
 * maximum, minimum and duration-weighted average of the segment values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Synchronization;

namespace alroVel.Workout
{
    public class dravivioWorkout : dravivioSynchronizationIdObject
    {
        string _name;
        dravivioWorkoutType _type;
        int _userId;
        string _userName;
        string _description;
        /// <summary>
        /// Coded certification level: the factory maps API strings to 0–4, Certificated reads 3 and
        /// Premium reads 4. Its setter raises no change notification.
        /// </summary>
        int _certification;
        float _tss;
        float _if;
        float _duration;
        int _rating;
        string _previewVideoURL;
        string _videoURL;
        bool _isFavourite;
        bool _synchronizeVideo;
        string _promoPictureUrl;

        /// <summary>
        /// Its ItemAdded, ItemChanged and ItemRemoved events are wired in the constructor to keep
        /// Duration in step with the segments.
        /// </summary>
        dravivioCollectionNotificator<dravivioWorkoutSegment> segments = new dravivioCollectionNotificator<dravivioWorkoutSegment>();
        List<dravivioWorkoutInstruction> instructions = new List<dravivioWorkoutInstruction>();

        public dravivioWorkout()
        {
            segments.ItemAdded += SegmentsAddedOrRemoved;
            segments.ItemChanged += Segments_ItemChanged;
            segments.ItemRemoved += SegmentsAddedOrRemoved;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public dravivioWorkoutType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; OnPropertyChanged("UserId"); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        /// <summary>
        /// True for any non-null description, including an empty string.
        /// </summary>
        public bool HasDescription
        {
            get { return _description != null; }
        }

        public string PromoPictureUrl
        {
            get { return _promoPictureUrl; }
            set { _promoPictureUrl = value; OnPropertyChanged("PromoPictureUrl"); }
        }

        public int Certification
        {
            get { return _certification; }
            set { _certification = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool Certificated => _certification == 3;

        [System.Xml.Serialization.XmlIgnore]
        public bool Premium
        {
            get { return _certification == 4; }
            // Setting true stores code 4. Setting false leaves the current code unchanged, so it
            // does not clear a premium flag.
            set
            {
                if (value)
                {
                    _certification = 4;
                }
            }
        }

        public float Duration
        {
            get { return _duration; }
            set { _duration = value; OnPropertyChanged("Duration"); }
        }

        /// <summary>
        /// Reads _duration as seconds, so 90 gives 1 minute 30 seconds.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan DurationTimeSpan => TimeSpan.FromSeconds(_duration);

        public float IF
        {
            get { return _if; }
            set { _if = value; OnPropertyChanged("IF"); }
        }

        public float TSS
        {
            get { return _tss; }
            set { _tss = value; OnPropertyChanged("TSS"); }
        }

        public int Rating
        {
            get { return _rating; }
            set { _rating = value; OnPropertyChanged("Rating"); }
        }

        public string PreviewVideoURL
        {
            get { return _previewVideoURL; }
            set { _previewVideoURL = value; OnPropertyChanged("PreviewVideoURL"); }
        }

        public string VideoURL
        {
            get { return _videoURL; }
            // The value goes through EmptyToNull before it is stored, and VideoStreamRequired
            // tests that stored value against null.
            set { _videoURL = value.EmptyToNull(); OnPropertyChanged("VideoURL"); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool VideoStreamRequired => VideoURL != null;

        public bool IsFavourite
        {
            get { return _isFavourite; }
            set { _isFavourite = value; OnPropertyChanged("IsFavourite"); }
        }

        public bool SynchronizeVideo
        {
            get { return _synchronizeVideo; }
            set { _synchronizeVideo = value; OnPropertyChanged("SynchronizeVideo"); }
        }

        public dravivioCollectionNotificator<dravivioWorkoutSegment> Segments => segments;

        public List<dravivioWorkoutInstruction> Instructions => instructions;

        /// <summary>
        /// Max and min are taken over segment Value, and avg weights each Value by its Duration.
        /// For example, (value 100, 60 s) and (value 200, 30 s) give (6000 + 6000) / 90 ≈ 133.3.
        /// With no segments, all three outputs are 0.
        /// </summary>
        public void GetResistanceValues(out float max, out float min, out float avg)
        {
            if (segments.Count == 0)
            {
                max = min = avg = 0;
                return;
            }
            max = segments.Max(s => s.Value);
            min = segments.Min(s => s.Value);
            avg = segments.Sum(s => s.Value * s.Duration) / segments.Sum(s => s.Duration);
        }

        /// <summary>
        /// Merges by index so that existing segment and instruction objects keep their identity.
        /// Overlapping positions are updated in place, the incoming objects beyond the local count
        /// are appended as they are, and surplus local items are dropped. For example, 5 local
        /// segments and 3 incoming segments update indices 0–2 and remove indices 3 and 4.
        /// </summary>
        public override void UpdateFromObject(dravivioSynchronizationObject obj)
        {
            base.UpdateFromObject(obj);
            dravivioWorkout webWorkout = obj as dravivioWorkout;
            if (webWorkout != null)
            {
                //update common segments
                int i;
                for (i = 0; i < segments.Count && i < webWorkout.segments.Count; i++)
                {
                    dravivioUpdateHelper.UpdateFromObject(segments[i], webWorkout.segments[i]);
                }
                //append new
                for (; i < webWorkout.segments.Count; i++)
                {
                    segments.Add(webWorkout.segments[i]);
                }
                //remove rest
                while (i < segments.Count) segments.RemoveAt(i);

                //update common instructions
                for (i = 0; i < instructions.Count && i < webWorkout.Instructions.Count; i++)
                {
                    dravivioUpdateHelper.UpdateFromObject(instructions[i], webWorkout.Instructions[i]);
                }
                //append new
                for (; i < webWorkout.Instructions.Count; i++)
                {
                    Instructions.Add(webWorkout.Instructions[i]);
                }
                //remove rest
                while (i < Instructions.Count) Instructions.RemoveAt(i);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        void SegmentsAddedOrRemoved(object sender, EventArgs e)
        {
            RecalculateValues();
        }

        void Segments_ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Duration or Value changes matter here. Other segment property changes, such as
            // Text, are ignored.
            if (e.PropertyName != "Duration" && e.PropertyName != "Value")
                return;

            RecalculateValues();
        }

        void RecalculateValues()
        {
            // Goes through the Duration setter, so a "Duration" change notification is raised for
            // listeners.
            Duration = segments.Sum(obj => obj.Duration);
        }
    }
}
