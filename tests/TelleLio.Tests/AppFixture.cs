using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Android.Host;
using Server;
using SharedCore;
using SharedCore.Helpers;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.fragments;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelleLio.Tests
{
	/// <summary>
	/// Starts the server stand-in on 127.0.0.1, points the app's settings at it and starts BookItApp on the
	/// stand-in Android host, as the start program does; once for every test in the "app" collection.
	/// </summary>
	public sealed class AppFixture : IDisposable
	{
		public StubHandle Server { get; }

		public AppFixture()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Server = StubServer.Start(port);
			SharedConfig.AppEnvironment = AppEnvironment.Development;
			SharedConfig.DevServiceEndpoint = Server.ServiceEndpoint;
			SharedConfig.DevChatHubEndpoint = Server.Url;
			SharedConfig.DevPortalEndpoint = Server.Url + "portal/";
			SharedConfig.DevBookingEndpoint = Server.Url;
			MapsHelper.MapsApiEndpoint = Server.Url;
			RegisterFragment.GoogleCaptchaVerificationUrl = Server.Url + "recaptcha/api/siteverify?secret={0}&response={1}";
			AndroidHost.Start(typeof(BookItApp), Path.Combine(Path.GetTempPath(), "tellelio-tests-" + Guid.NewGuid().ToString("N")));
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	[CollectionDefinition("app")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
