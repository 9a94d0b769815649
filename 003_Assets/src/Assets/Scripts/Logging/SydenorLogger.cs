/*
 * Hands out NLogger instances from the NLogManager singleton by name. Each other overload turns
 * its argument into a type and uses that type's readable full name as the logger name. The
 * argument can be a type, a method, an object or the calling frame.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using UnityEngine;

namespace PeldaRia.Logging
{
    public static class SydenorLogger
    {
        public static NLogger GetLogger(string name)
        {
            return Singleton<NLogManager>.Instance.GetLogger(name, null, null);
        }

        public static NLogger GetLogger(Type type)
        {
            return GetLogger(GetNiceTypeName(type, true));
        }

        public static NLogger GetLogger(MethodBase method)
        {
            return GetLogger(method.DeclaringType);
        }
        
        public static NLogger GetLogger(object obj)
        {
            return GetLogger(obj.GetType());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NLogger GetLogger()
        {
            // Frame 1 is whoever called this method. NoInlining keeps this method from being
            // merged into its caller, so that frame stays the caller's.
            var stackFrame = new System.Diagnostics.StackFrame(1, false);
            return GetLogger(stackFrame.GetMethod().DeclaringType);
        }
        
        private static string GetNiceTypeName(Type type, bool full = false)
        {
            var niceName = full ? type.FullName : type.Name;

            if (!type.IsGenericType)
                return niceName;

            // For List<int>, the FullName is cut at the backtick to
            // "System.Collections.Generic.List", and the result becomes
            // "System.Collections.Generic.List<Int32>". Type arguments use short names.
            niceName = niceName.Substring(0, niceName.IndexOf('`'));
            niceName += "<" + String.Join(",", type.GetGenericArguments().Select(arg => GetNiceTypeName(arg, false))) + ">";

            return niceName;
        }
    }
}
