/*
 * Base for Unity components: each instance gets its own read-only logger at construction.
 */
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class MonoBehaviourWithLog : MonoBehaviour
    {
        protected readonly NLogger logger;

        public MonoBehaviourWithLog()
        {
            logger = SydenorLogger.GetLogger(this);
        }
    }
}
