// The start: does the Android host's part. It points the app at this machine, creates BookItApp through
// the stand-in host, starts the launcher activity and prints the screen, then delivers the lines read
// from standard input as a user would: tap <id>, type <id> <text>, done <id> (the keyboard's Done key), item <id> <position>, long <id> <position> (a long press), pick <file> (answers a gallery pick or camera capture),
// push <key=value;...> (a push message as Firebase delivers it), open <n> / dismiss <n> (tap / swipe away notification n),
// keys <text> (typed key by key into the field that has focus), link [<id or text>] (follows a link of the web page shown; alone it lists them),
// js <object>.<method> [<argument>] (what the page's script calls on the app's JS bridge), token <token> (Firebase issues a new token),
// boot (the device has booted), back, screen, quit. A field without an id is named as the screen prints it (EditText#2) or by its hint ("First name").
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
// The phone has location on: a fix in downtown Toronto.
AndroidHost.Run(() => ((Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService)).SetTestProviderLocation("gps", new Android.Locations.Location("gps") { Latitude = 43.65, Longitude = -79.38 }));
AndroidHost.StartLauncher();
Console.WriteLine(AndroidHost.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
	var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
	// A name with spaces (a hint) is quoted: type "First name" Ann.
	if (parts.Length > 1 && parts[1].StartsWith('"') && line.Split('"', 3) is { Length: 3 } quoted)
	{
		parts = new[] { parts[0], quoted[1], quoted[2].Trim() };
	}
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
			case "done": AndroidHost.Editor(parts[1], Android.Views.InputMethods.ImeAction.Done); break;
			case "item": AndroidHost.Item(parts[1], int.Parse(parts[2])); break;
			case "long": AndroidHost.LongItem(parts[1], int.Parse(parts[2])); break;
			case "pick": AndroidHost.AnswerPick(parts[1]); break;
			case "push":
				var push = new Firebase.Messaging.RemoteMessage.Builder("app");
				foreach (var pair in line.Trim()[4..].Split(';', StringSplitOptions.RemoveEmptyEntries)) { var kv = pair.Split('=', 2); push.AddData(kv[0].Trim(), kv.Length > 1 ? kv[1] : ""); }
				AndroidHost.Run(() => Firebase.Messaging.FirebaseMessagingService.Deliver(Android.App.Application.Context, push.Build()));
				Console.WriteLine(string.Join(Environment.NewLine, AndroidHost.Notifications.Select((n, i) => $"[notification {i}] {n}")));
				break;
			case "open": AndroidHost.OpenNotification(int.Parse(parts[1])); break;
			case "dismiss": AndroidHost.Run(() => AndroidHost.Notifications[int.Parse(parts[1])].DeleteIntent?.Send()); break;
			case "keys": AndroidHost.Keys(line.Trim().Substring(4).TrimStart()); break;
			case "link": if (AndroidHost.Link(parts.Length > 1 ? line.Trim().Substring(4).Trim() : null) is { } links) { Console.WriteLine(links); continue; } break;
			case "js": AndroidHost.Script(parts[1], parts.Length > 2 ? new[] { parts[2] } : Array.Empty<string>()); break;
			case "token": AndroidHost.Run(() => Firebase.Iid.FirebaseInstanceId.RefreshToken(Android.App.Application.Context, parts[1])); break;
			case "boot":
				AndroidHost.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
				Console.WriteLine("[services] " + string.Join(", ", AndroidHost.Services));
				break;
			case "back": AndroidHost.Back(); break;
			case "screen": break;
			case "quit": return;
			default: Console.WriteLine("commands: tap <id>, type <id> <text>, done <id>, item <id> <position>, long <id> <position>, pick <file>, push <key=value;...>, open <n>, dismiss <n>, keys <text>, link [<id or text>], js <object>.<method> [<argument>], token <token>, boot, back, screen, quit"); continue;
		}
	}
	catch (Exception ex)
	{
		Console.WriteLine("! " + ex.Message);
	}
	Console.WriteLine(AndroidHost.Screen());
}
