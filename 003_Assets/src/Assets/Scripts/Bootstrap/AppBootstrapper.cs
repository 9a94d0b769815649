/*
 * Runs logger configuration once, before the first scene loads; the static flag makes any repeated
 * call to Init return immediately.
 */
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor
{
    public class AppBootstrapper
    {
        static bool initialized;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            LoggerConfigurer.Configure();
        }
    }
}
