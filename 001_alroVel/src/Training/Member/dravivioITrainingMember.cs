using System;

namespace alroVel.Training.Member
{
    /// <summary>
    /// Interface to hold a traning member of multitraning
    /// </summary>
    public interface dravivioITrainingMember:IDisposable
    {
        
        /// <summary>
        /// Member name 
        /// </summary>
        String MemberName
        {
            get;
        }

        /// <summary>
        /// The avartaurl of the user
        /// </summary>
        string MemberAvatarUrl
        {
            get;
        }

        string MemberCountryCode
        {
            get;
        }

        /// <summary>
        /// Weight is single precision, while the profile member's distances and positions are
        /// doubles.
        /// </summary>
        float MemberWeight
        {
            get;
        }

        /// <summary>
        /// Last known activity of diffent sensor values
        /// </summary>
        dravivioAttributeValue[] LastActivityValues
        {
            get;
        }
        /// <summary>
        /// The last activity value (HR,Cadence or Speed) of the user
        /// </summary>
        dravivioAttributeValue GetLastActivityValueByAttribute(dravivioAttribute AttributeType);

        /// <summary>
        /// The member is passed with each value, so one handler can watch several members.
        /// </summary>
        event dravivioMemberAttributeValueAction ValueChanged;
    }

    /// <summary>
    /// Start, Stop and Break are aliases of AutoResume, AutoPause and AutoStop. None is zero and is
    /// the default.
    /// </summary>
    public enum dravivioPedalingChangeType
    {
        None,
        AutoPause,
        AutoResume,
        AutoStop,
        Start = AutoResume,
        Stop = AutoPause,
        Break = AutoStop
    }

    public delegate void dravivioMemberAttributeValueAction(dravivioITrainingMember member, dravivioAttributeValue val);
    public delegate void dravivioTrainingMemberAction(dravivioTrainingMember member);
}
