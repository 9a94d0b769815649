/*
 * Pairs an attribute with a double value and treats NaN and infinite values as unusable, which
 * GetValidValue turns into NaN.
 */
namespace alroVel
{
    /// <summary>
    /// A value of one attribute.
    /// </summary>
    public class dravivioAttributeValue
    {
        public dravivioAttributeValue(dravivioAttribute attribute, double value)
        {
            Attribute = attribute;
            Value = value;
        }

        public dravivioAttribute Attribute { get; private set; }

        public double Value { get; private set; }

        public virtual bool IsValid
        {
            get { return IsValidValue(Value); }
        }

        /// <summary>
        /// The value, or NaN when it is not valid.
        /// </summary>
        public double GetValidValue()
        {
            return IsValid ? Value : double.NaN;
        }

        /// <summary>
        /// For example 0 and -5 are valid, while NaN and positive infinity are not.
        /// </summary>
        public static bool IsValidValue(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Gives, for example, "Power: 250".
        /// </summary>
        public override string ToString()
        {
            return Attribute + ": " + Value;
        }

        public delegate void dravivioAttributeValueAction(dravivioAttributeValue val);
    }
}
