/*
 * Generic delegate signatures for one value, an old and new value, and typed sender events.
 */
namespace alroVel
{
    public delegate void GenericValueAction<T>(T value);

    public delegate void GenericValueChangedAction<T>(T oldValue, T newValue);

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
