/*
 * Defines a source of current device attribute values that can be read all at once or one
 * attribute at a time, and that raises NewValue for each new value. The container interface
 * exposes several such sources with its own NewValue event.
 */
namespace alroVel.Device.ValueReader
{
    public interface IDeviceValuesProvider
    {
        dravivioDeviceAttributeValue[] CurrentValues { get; }
        dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType);
        event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue;
    }

    public interface dravivioIDeviceValuesProvidersContainer
    { 
        IDeviceValuesProvider[] ValuesProviders { get;}
        event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue;
    }

    
}
