using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using ZALRIVIO.Properties;
using ZALRIVIO.ProxyService;
using ZALRIVIO.ProxyService.CommandArgServices;
using Xunit;

namespace ZALRIVIO.Tests
{
    public class ProxyServiceTests
    {
        public class RecordingCommandArgsService : ICommandArgsService
        {
            public static readonly List<string> Received = new List<string>();

            public bool DelegateCommandArgs(string filePath)
            {
                lock (Received)
                {
                    Received.Add(filePath);
                }
                return true;
            }
        }

        [Fact]
        public void ASecondStartHandsItsPathToTheRunningCopyAndFailsWithoutOne()
        {
            var clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            ChannelEndpointElement endpoint = null;
            foreach (ChannelEndpointElement element in clients.Endpoints)
            {
                if (element.Name == "CommandArgsService")
                {
                    endpoint = element;
                }
            }

            var host = new ServiceHost(typeof(RecordingCommandArgsService));
            host.AddServiceEndpoint(typeof(ICommandArgsService), new NetTcpBinding(endpoint.BindingConfiguration), endpoint.Address);
            host.Open();
            try
            {
                Assert.True(CommandArgProxyClient.Instance.DelegateCommandArgs("/photos/first.jpg"));
                Assert.True(CommandArgProxyClient.Instance.DelegateCommandArgs("/photos/second"));
            }
            finally
            {
                host.Close();
            }

            Assert.Equal(new[] { "/photos/first.jpg", "/photos/second" }, RecordingCommandArgsService.Received);
            Assert.False(CommandArgProxyClient.Instance.DelegateCommandArgs("/photos/third.jpg"));
        }

        [Fact]
        public void TheLicenceServiceOutOfReachGivesNoAnswerAndFailsActivation()
        {
            Settings.Default["LicenceServiceUrl"] = "https://127.0.0.1:" + LocalServer.FreePort() + "/LicenceService.svc";

            Assert.Equal(string.Empty, ZalrivioProxyClient.Instance.RecordUsage("MACHINE-7", true, 0));
            Assert.ThrowsAny<CommunicationException>(() => ZalrivioProxyClient.Instance.ActivateLicenceKey("MACHINE-7", "KEY-1234-ABCD"));
        }
    }
}
