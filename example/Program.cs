// The start: does the Android host's part. It points the app at this machine, creates BookItApp through
// the stand-in host, starts the launcher activity and prints the screen, then delivers the lines read
// from standard input as a user would: tap <id>, type <id> <text>, item <id> <position>, back, screen, quit.
using Android.Host;
using SharedCore;
using SharedCore.Helpers;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.fragments;

var server = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
SharedConfig.AppEnvironment = AppEnvironment.Development;
SharedConfig.DevServiceEndpoint = server + "BookItSvc.svc/";
SharedConfig.DevChatHubEndpoint = server;
SharedConfig.DevPortalEndpoint = server + "portal/";
SharedConfig.DevBookingEndpoint = server;
MapsHelper.MapsApiEndpoint = server;
RegisterFragment.GoogleCaptchaVerificationUrl = server + "recaptcha/api/siteverify?secret={0}&response={1}";

var dataDir = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "tellelio-example");
Directory.CreateDirectory(dataDir);
AndroidHost.Start(typeof(BookItApp), dataDir);
AndroidHost.StartLauncher();
Console.WriteLine(AndroidHost.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
	var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
	if (parts.Length == 0)
	{
		continue;
	}
	try
	{
		switch (parts[0])
		{
			case "tap": AndroidHost.Tap(parts[1]); break;
			case "type": AndroidHost.Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
			case "item": AndroidHost.Item(parts[1], int.Parse(parts[2])); break;
			case "back": AndroidHost.Back(); break;
			case "screen": break;
			case "quit": return;
			default: Console.WriteLine("commands: tap <id>, type <id> <text>, item <id> <position>, back, screen, quit"); continue;
		}
	}
	catch (Exception ex)
	{
		Console.WriteLine("! " + ex.Message);
	}
	Console.WriteLine(AndroidHost.Screen());
}
