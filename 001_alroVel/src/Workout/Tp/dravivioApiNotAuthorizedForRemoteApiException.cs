/*
 * Exception that the TP WOD list operation returns for error code 5010; it only passes the error
 * to the base exception.
 */
using alroVel.Api;

namespace alroVel.Workout.Tp
{
	public class dravivioApiNotAuthorizedForRemoteApiException : dravivioApiException
    {
        public dravivioApiNotAuthorizedForRemoteApiException(dravivioError error)
			 : base(error)
        {
        }
    }
}
