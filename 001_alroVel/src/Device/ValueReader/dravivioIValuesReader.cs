namespace alroVel.Device.ValueReader
{
    /// <summary>
    /// The current value of each attribute, merged from several sources.
    /// </summary>
    public interface dravivioIValuesReader
    {
        dravivioAttributeValue[] CurrentValues { get; }
        dravivioAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType);
        event dravivioAttributeValue.dravivioAttributeValueAction ValueChanged;
    }
}
