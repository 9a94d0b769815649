using msr = System.Runtime.Remoting;
using msrc = System.Runtime.Remoting.Channels;
using msrci = System.Runtime.Remoting.Channels.Ipc;
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace EvriNia
{
    public class AppIpc
    {
        public static readonly string PROXY_OBJECT_NAME = "IpcHandler";

        public AppIpc(string channelName)
        {
            channelName = string.Format("{0}_{1}", System.Environment.UserName, channelName);
            ChannelName = channelName;
        }

        private string ChannelName { get; set; }

        public void RegisterServer()
        {
            IDictionary properties = new Hashtable();
            properties["portName"] = ChannelName;
            properties["authorizedGroup"] = GetCurrentUserAccountName();

            var serverProvider = new msrc.BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

            msrc.ChannelServices.RegisterChannel(new msrci.IpcServerChannel(properties, serverProvider), false);
            msr.RemotingConfiguration.RegisterWellKnownServiceType(typeof(IpcHandler), PROXY_OBJECT_NAME, msr.WellKnownObjectMode.SingleCall);
        }

        public IpcHandler GetClientHandler()
        {
            msrc.ChannelServices.RegisterChannel(new msrci.IpcClientChannel(), false);
            var url = string.Format("ipc://{0}/{1}", ChannelName, PROXY_OBJECT_NAME);
            return (IpcHandler)msr.RemotingServices.Connect(typeof(IpcHandler), url);
        }

        private static string GetCurrentUserAccountName()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.Name;
            }
        }
    }
}
