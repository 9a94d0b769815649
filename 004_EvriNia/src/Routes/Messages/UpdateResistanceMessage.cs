/*
 * Carries one resistance value, fixed at construction.
 */
namespace EvriNia.Routes.Messages
{
    public class UpdateResistanceMessage
    {
        public int Resistance { get; private set; }
        public UpdateResistanceMessage(int resistance)
        {
            Resistance = resistance;
        }
    }
}
