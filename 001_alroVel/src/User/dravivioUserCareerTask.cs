/*
 * Holds one career task: its id, numeric type id, multi-task flag, description, target value, the
 * user's reached value and a finished flag. Id, TypeId, IsMultiTask and IsFinished serialize as
 * XML attributes. Type is a typed view over TypeId that XML serialization skips and that carries
 * the synchronization mark with synchronize set to false.
 */
using System.Xml.Serialization;
using alroVel.Synchronization;

namespace alroVel.User
{
    public class dravivioUserCareerTask
    {
        private int _id;
        private int _typeId;
        private bool _isMultiTask;

        private string _description;

        private int _value;
        private int _userValue;
        private bool _isFinished;

        [XmlAttribute]
        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }

        [XmlAttribute]
        public int TypeId
        {
            set
            {
                _typeId = value; 
            }
            get
            {
                return _typeId;
            }
        }

        [XmlAttribute]
        public bool IsMultiTask
        {
            set
            {
                _isMultiTask = value;
            }
            get { return _isMultiTask; }
        }        

        /// <summary>
        /// Type stores nothing of its own: setting it writes the enum's integer into TypeId and
        /// reading casts TypeId back, so a TypeId with no matching enum member still reads back as
        /// that raw number cast to the enum.
        /// </summary>
        [XmlIgnore]
        [dravivioSynchronizationMark(synchronize: false)]
        public dravivioUserCareerTaskType Type
        {
            set
            {
                TypeId = (int) value;
            }
            get
            {
                return (dravivioUserCareerTaskType) TypeId;
            }
        }

        [XmlAttribute]
        public bool IsFinished
        {
            set
            {
                _isFinished = value;
            }
            get
            {
                return _isFinished;
            }
        }

        /// <summary>
        /// UserValue and Value are stored separately; nothing here compares them or sets IsFinished
        /// from them.
        /// </summary>
        public int UserValue
        {
            set
            {
                _userValue = value;
            }
            get
            {
                return _userValue;
            }
        }

        public int Value
        {
            set
            {
                _value = value;
            }
            get
            {
                return _value;
            }
        }

        public string Description
        {
            set
            {
                _description = value;
            }
            get
            {
                return _description;
            }
        }


    }//class
}
