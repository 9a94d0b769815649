/*
 * Base of a training's riders: it holds the training a rider belongs to and the last value of each
 * attribute. Subclasses fill those values and announce them through the weak ValueChanged event,
 * and they supply the name, avatar and country.
 */
using System.Linq;

namespace alroVel.Training.Member
{
    /// <summary>
    /// A rider of a training: the last values of its attributes.
    /// </summary>
    public abstract class dravivioTrainingMember : dravivioPropertyChangeNotificator, dravivioITrainingMember
    {
        protected readonly dravivioTraining training;
        /// <summary>
        /// Starts empty, so lookups and LastActivityValues work before any value arrives.
        /// </summary>
        protected dravivioAttributeValue[] lastActivityValues = new dravivioAttributeValue[0];
        protected dravivioWeakEvent<dravivioMemberAttributeValueAction> _ValueChanged;

        public event dravivioMemberAttributeValueAction ValueChanged { add { _ValueChanged += value; } remove { _ValueChanged -= value; } }

        protected dravivioTrainingMember(dravivioTraining training)
        {
            this.training = training;
        }

        public dravivioTraining Training
        {
            get { return training; }
        }

        public abstract string MemberName { get; }

        public abstract string MemberAvatarUrl { get; }

        public abstract string MemberCountryCode { get; }

        public virtual float MemberWeight
        {
            get { return 0; }
        }

        public dravivioAttributeValue[] LastActivityValues
        {
            get { return lastActivityValues; }
        }

        public dravivioAttributeValue GetLastActivityValueByAttribute(dravivioAttribute AttributeType)
        {
            // Linear search that returns the first value of that attribute, or the type's default
            // when none matches, including before any value is set.
            return lastActivityValues.FirstOrDefault(v => v.Attribute == AttributeType);
        }

        /// <summary>
        /// Does nothing here; the virtual partner's override detaches from the training's time
        /// event and then calls this.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
