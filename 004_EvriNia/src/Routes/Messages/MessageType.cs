/*
 * Message kinds that control a training session and close its detail and results screens.
 */
namespace EvriNia.Routes.Messages
{
    public enum MessageType
    {
        PauseTraining = 0,
        ResumeTraining = 1,
        RestartTraining = 2,
        ShowCoolDown = 3,
        CloseTrainingDetail = 4,
        CloseRouteResults = 5,
        WindowClosing = 6,
        ExitTraining = 7
    }
}
