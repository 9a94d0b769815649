/*
 * Contract for UI scripts that accept a global UI scale factor.
 */
namespace Assets.Scripts.Utils.UI
{
    public interface IGlobalScalingUIScript
    {
        void SetGlobalUIScale(float scale);
    }
}
