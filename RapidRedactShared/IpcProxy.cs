using System;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

using OCL_Logging;


namespace RapidRedact
{
  /// <summary>
  /// Base class for server proxies that communicate over an inter-process communication channel
  /// </summary>
  public abstract class IpcProxy : MarshalByRefObject
  {
    /// <summary>
    /// Register a singleton (i.e. "native .NET" behavior that uses this instance of this class for all
    /// incoming method invocations)
    /// </summary>
    /// <param name="proxyType">Concrete type of derivative class</param>
    /// <param name="ipcPortName">IPC port name, which must be unique for this process</param>
    /// <param name="ipcServiceName">IPC service name, which must be unique for this port name</param>
    protected static void RegisterSingletonServer(Type proxyType, string ipcPortName, string ipcServiceName)
    {
      Log.Info(string.Format("Registering IPC singleton server on port {0}, service {1} for proxy {2}", ipcPortName, ipcServiceName, proxyType.FullName));

      // Register the IPC channel
      var ipcServerChannel = new IpcServerChannel(ipcPortName, ipcPortName);
      // The channel name and the port are both ipcPortName, so a second server with the same port
      // name in one process fails to register. Security is disabled on Mono.
      ChannelServices.RegisterChannel(ipcServerChannel, Type.GetType("Mono.Runtime") == null);

      // Register this instance as a singleton
      RemotingConfiguration.RegisterWellKnownServiceType(proxyType, ipcServiceName, WellKnownObjectMode.Singleton);

      Log.Verbose("Registered IPC singleton server successfully");
    }
  }
}
