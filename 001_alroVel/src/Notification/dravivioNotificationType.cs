using System;
using System.Linq;

namespace alroVel.Notification
{
    /// <summary>
    /// Values are explicit and not contiguous: 6 to 9 and 11 are unused. Keep existing numbers
    /// unchanged and give new types their own unused number.
    /// </summary>
    public enum dravivioNotificationType
    {
        /// <summary>
        /// Request to be friend
        /// </summary>
        FriendshipRequest = 1,
        /// <summary>
        /// Cancel friendship
        /// </summary>
        FriendshipCancel = 2,
        /// <summary>
        /// Friendship agreement
        /// </summary>
        FriendshipAccept = 3,
        /// <summary>
        /// Private message between friend
        /// </summary>
        PrivateMessage = 4,
        /// <summary>
        /// Online race remainder
        /// </summary>
        OnlineRaceReminder = 5,
        /// <summary>
        /// Online race invitation
        /// </summary>
        OnlineRaceInvitation = 10,
        /// <summary>
        /// FTP result notification
        /// </summary>
        FTPChangedMessage = 12,
        /// <summary>
        /// Achievement coming via web
        /// </summary>
        AchievementMessage = 13,
        /// <summary>
        /// Email verification required no active
        /// </summary>
        EmailVerification = 14,
        /// <summary>
        /// Challenge available if available the challenge is enrolled or want to take the challenge
        /// </summary>
        ChallengeAvailable = 15,
        /// <summary>
        /// Challenge Progress notification
        /// </summary>
        ChallengeProgress = 16,
        /// <summary>
        /// Challenge result comes
        /// </summary>
        ChallengeResult = 17,
        /// <summary>
        /// Challenge invitation from a friend
        /// </summary>
        ChallengeInvitation = 18,
        /// <summary>
        /// Challenge start
        /// </summary>
        ChallengeStart = 19,
        /// <summary>
        /// Ride reminder for challenge
        /// </summary>
        ChallengeReminder = 20,
        /// <summary>
        /// System wide variable message
        /// </summary>
        SystemMessage = 21,
        /// <summary>
        /// Tip week message
        /// </summary>
        TipMessage = 22,
        /// <summary>
        /// Workout promo message
        /// </summary>
        WorkoutPromo = 23,
        /// <summary>
        /// Route promo message
        /// </summary>
        RoutePromo = 24,
        /// <summary>
        /// Advertisement message at the 7th week
        /// </summary>
        Advertisement = 25,
        /// <summary>
        /// Track top 10 change
        /// </summary>
        RouteChangeTop10 = 26,
        /// <summary>
        /// Career congratulation
        /// </summary>
        CareerCongratulation = 27,
        /// <summary>
        /// Career progress
        /// </summary>
        CareerProgress = 28,
        /// <summary>
        /// Values continue one by one from 29 up to 44.
        /// </summary>
        AlertFailMaintenance = 29,
        InformationPromotion = 30,
        FriendshipRequestRejected = 31,
        ChatGroupMessage = 32,
        OnlineRaceJoinedReminder = 33,
        ChallengeJoinReminder = 34,
        ChallengeStartReminder = 35,
        ChallengeEnd = 36,
        ChallengeEndReminder = 37,
        ChallengeNextStage = 38,
        CareerTrophyGained = 39,
        CareerLastRecordReminder = 40,
        RoutePretraining = 41,
        RouteReadyForRide = 42,
        WorkoutPretraining = 43,
        scoreLevelUp = 44,
        /// <summary>
        /// The names below are aliases that share the number of an earlier member; for example,
        /// FriendshipRequestReceived equals 1. A switch cannot list two names with the same number,
        /// and ToString on such a value may return either name.
        /// </summary>
        FriendshipRequestReceived = FriendshipRequest,
        FriendshipRequestAccepted = FriendshipAccept,
        ChatMessage = PrivateMessage,
        OnlineRaceStartReminder = OnlineRaceReminder,
        FtpEstimate = FTPChangedMessage,
        CareerLevelAchieved = CareerCongratulation
    }
}
