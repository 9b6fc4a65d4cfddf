using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DownloadManager.UI.Resources
{
    /// <summary>
    /// An application that takes the command line of a second instance.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// The window messages the native message handler receives.
    /// </summary>
    internal enum WM
    {
    }

    /// <summary>
    /// Keeps one instance per user: the first one holds a named mutex and listens on an IPC
    /// channel; a later one hands its command line to the first and exits.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static IpcServerChannel channel;

        /// <summary>
        /// True for the first instance. A later one returns false, after handing its command line
        /// to the first when signalFirstInstance is set.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName, bool signalFirstInstance)
        {
            string applicationIdentifier = uniqueName + Environment.UserName;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out bool firstInstance);
            if (firstInstance)
            {
                channel = new IpcServerChannel(applicationIdentifier);
                ChannelServices.RegisterChannel(channel, true);
                RemotingServices.Marshal(new IpcRemoteService(), ServiceName);
            }
            else if (signalFirstInstance)
            {
                var clientChannel = new IpcClientChannel();
                ChannelServices.RegisterChannel(clientChannel, true);
                var firstInstanceService = (IpcRemoteService)RemotingServices.Connect(
                    typeof(IpcRemoteService), "ipc://" + applicationIdentifier + "/" + ServiceName);
                firstInstanceService.InvokeFirstInstance(Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }

            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        private const string ServiceName = "SingleInstanceApplicationService";

        private class IpcRemoteService : MarshalByRefObject
        {
            /// <summary>Runs in the first instance: hands the arguments to the application on its UI thread.</summary>
            public void InvokeFirstInstance(IList<string> args)
            {
                Application.Current?.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(() => ((TApplication)Application.Current).SignalExternalCommandLineArgs(args)));
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
