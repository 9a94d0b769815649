/*
 * Declares a marker attribute for classes and a hook that watches every assembly loaded into the
 * current AppDomain. CheckAssemblyLoad only subscribes the handler. Each load whose full name
 * starts with "ManagedInjector" is logged as an error, but the load itself is not blocked.
 */
using System;
using System.Security;
using System.Windows;
using Caliburn.Micro;

using alroVel.Api;
using EvriNia.Challenges;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Container
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContainerObjectAttribute : Attribute
    {
    }

    public static class SecurityPrecautions
    {
        public static void CheckAssemblyLoad()
        {
            // Each call adds another handler, so calling this twice logs every match twice.
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
        }

        private static log4net.ILog GetLogger()
        {
            return alroVel.dravivioLogger.GetLogger(typeof(SecurityPrecautions));
        }

        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            string assemblyName = args.LoadedAssembly.FullName;
            if (assemblyName.StartsWith("ManagedInjector"))
            {
                GetLogger().Error(String.Format("Injected assembly: {0}", assemblyName));
            }
        }
    }
}
