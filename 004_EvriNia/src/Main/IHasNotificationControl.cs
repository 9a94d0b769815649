/*
 * Internal contract that returns a notification control holder as an object.
 */
namespace EvriNia.Main
{
    internal interface IHasNotificationControl
    {
        object GetNotificationControlHolder();
    }
}
