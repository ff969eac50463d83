// Stand-in of the app's backend BookItSvc.svc (REST, JSON) and SignalR 2 chat hub: an in-memory server on 127.0.0.1.
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelleLio.Models;
using TelleLio.Models.Models;

namespace Server;

/// <summary>A running stand-in: its address, its data and a way to stop it.</summary>
public class StubHandle
{
	public WebApplication App { get; init; }
	public Store Store { get; init; }
	public string Url { get; init; }
	public string ServiceEndpoint => Url + "BookItSvc.svc/";
	public void Stop() { App.StopAsync().Wait(); }
}

public static class StubServer
{
	public static StubHandle Start(int pPort, string pDataFile = null)
	{
		pDataFile ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
		var url = $"http://127.0.0.1:{pPort}/";
		var store = Store.Load(pDataFile, url);
		var builder = WebApplication.CreateSlimBuilder();
		builder.WebHost.UseUrls(url.TrimEnd('/'));
		builder.Logging.ClearProviders();
		builder.Logging.AddSimpleConsole();
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		builder.Logging.AddFilter("Server", LogLevel.Information);
		var app = builder.Build();
		Api.Map(app, store);
		Hub.Map(app, store);
		app.StartAsync().Wait();
		return new StubHandle { App = app, Store = store, Url = url };
	}

	public static void Main(string[] args)
	{
		int port = 5080;
		for (int i = 0; i < args.Length - 1; i++)
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
		var h = Start(port, args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault());
		Console.WriteLine($"stub server listening on {h.Url} (service {h.ServiceEndpoint}, hub {h.Url}signalr)");
		h.App.WaitForShutdown();
	}
}

/// <summary>One call: the unwrapped request body, the caller's account and helpers to read fields.</summary>
public class Req
{
	public Store St;
	public JObject B;
	public HttpContext Http;
	public Account Acc;
	public IFormCollection Form;
	public long UserId => Acc?.User.UserId ?? 0;
	/// <summary>The business the request is for: its CompanyId, or the seeded company while the app has chosen none.</summary>
	public long CompanyId => L("CompanyId") != 0 ? L("CompanyId") : St.Company.CompanyId;

	public JToken this[string k] => B?.GetValue(k, StringComparison.OrdinalIgnoreCase) ?? (Form != null && Form.ContainsKey(k) ? new JValue(Form[k].ToString()) : null);
	public long L(string k) { var t = this[k]; return t == null || t.Type == JTokenType.Null || t.ToString() == "" ? 0 : Convert.ToInt64(t.ToObject<decimal>()); }
	public decimal M(string k) { var t = this[k]; return t == null || t.Type == JTokenType.Null ? 0 : t.ToObject<decimal>(); }
	public string S(string k) { var t = this[k]; return t == null || t.Type == JTokenType.Null ? null : t.ToString(); }
	public bool Bo(string k) { var t = this[k]; return t != null && t.Type == JTokenType.Boolean && (bool)t; }
	public DateTime? D(string k) { var t = this[k]; return t == null || t.Type == JTokenType.Null ? null : t.ToObject<DateTime>(); }
	public TimeSpan? T(string k) { var t = this[k]; return t == null || t.Type == JTokenType.Null ? null : Api.ParseTime(t.ToString()); }
	public T O<T>(string k) { var t = this[k]; return t == null || t.Type == JTokenType.Null ? default : t.ToObject<T>(JsonSerializer.Create(Api.JsonIn)); }
}

public static partial class Api
{
	public static readonly JsonSerializerSettings JsonIn = new JsonSerializerSettings { Converters = { new TimeReader() } };
	static readonly Dictionary<string, (bool Auth, Func<Req, object> Fn)> mHandlers = new(StringComparer.OrdinalIgnoreCase);
	static ILogger mLog;

	/// <summary>Reads TimeSpan written as ISO 8601 ("PT9H30M") or as "09:30:00".</summary>
	public class TimeReader : JsonConverter
	{
		public override bool CanConvert(Type t) => t == typeof(TimeSpan) || t == typeof(TimeSpan?);
		public override bool CanWrite => false;
		public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => throw new NotSupportedException();
		public override object ReadJson(JsonReader r, Type t, object e, JsonSerializer s) => r.TokenType == JsonToken.Null ? null : ParseTime(r.Value.ToString());
	}

	public static TimeSpan ParseTime(string s)
	{
		return s.StartsWith("P") || s.StartsWith("-P") ? XmlConvert.ToTimeSpan(s) : TimeSpan.Parse(s);
	}

	static void On(string pMethod, Func<Req, object> pFn, bool pAuth = true) { mHandlers[pMethod] = (pAuth, pFn); }

	public static void Map(WebApplication app, Store store)
	{
		mLog = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Server");
		MapAccount(); MapCatalog(); MapBooking(); MapPayments(); MapContent(); MapWizard();
		app.MapPost("/BookItSvc.svc/{method}", (string method, HttpContext ctx) => Handle(method, ctx, store));
		MapPages(app, store);
	}

	public static void Info(string pMsg) { mLog.LogInformation("{msg}", pMsg); }

	static async Task Handle(string method, HttpContext ctx, Store store)
	{
		if (!mHandlers.TryGetValue(method, out var h))
		{
			ctx.Response.StatusCode = 404;
			return;
		}
		var req = new Req { St = store, Http = ctx };
		if (ctx.Request.HasFormContentType)
			req.Form = await ctx.Request.ReadFormAsync();
		else
		{
			var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
			var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, JsonIn);
			var props = body.Properties().ToList();
			req.B = props.Count == 1 && props[0].Value is JObject inner ? inner : body;
		}
		object ret;
		lock (store.Sync)
		{
			ret = Check(req, h.Auth) ?? h.Fn(req);
			if (ret is ISvcReturn sr && sr.Success)
				Stamp(sr, req);
			else if (ret is ISvcReturn f && req.S("Lang") == "fr-CA" && French.TryGetValue(f.Message ?? "", out var fr))
				f.Message = fr;
		}
		ctx.Response.ContentType = "application/json; charset=utf-8";
		await ctx.Response.WriteAsync(JsonConvert.SerializeObject(ret));
	}

	/// <summary>The answers the server gives in French to a request whose Lang is fr-CA.</summary>
	static readonly Dictionary<string, string> French = new() { ["The user name or password is incorrect."] = "Le nom d'utilisateur ou le mot de passe est incorrect." };

	/// <summary>Version and session checks that come before any handler.</summary>
	static object Check(Req r, bool pAuth)
	{
		var version = r.Http.Request.Headers["AppVersion"].ToString();
		if (Version.TryParse(version, out var v) && Version.TryParse(r.St.MinAppVersion, out var min) && v < min)
		{
			var ret = Fail<BICheckVersionReturn>("This version of the app is out of date.", "Failure", "OutOfDate");
			ret.AppLinks = r.St.Company.AppLinks;
			return ret;
		}
		var token = r.Http.Request.Headers["Token"].ToString();
		if (!string.IsNullOrEmpty(token) && r.St.Tokens.TryGetValue(token, out var t) && !r.St.SignedOut.Contains((token, r.L("CompanyId"))))
		{
			if (t.Expires < DateTime.Now)
			{
				if (!pAuth) return null;
				var ret = Fail<SvcReturn>("Session expired.", "TokenExpired");
				ret.UserId = t.UserId;
				return ret;
			}
			r.Acc = r.St.AccountById(t.UserId);
		}
		if (pAuth && r.Acc == null)
			return Fail<SvcReturn>("Not signed in.", "Unauthorized");
		return null;
	}

	/// <summary>Fills the user and company settings every successful answer carries.</summary>
	static void Stamp(ISvcReturn sr, Req r)
	{
		sr.Status ??= "Success";
		sr.SubStatus ??= "Success";
		sr.CurrencySymbol = "$";
		sr.IsStripeEnabled = true;
		sr.IsPayPalEnabled = true;
		sr.CanChat = true;
		if (r.Acc == null) return;
		var u = r.Acc.User;
		if (sr.UserId == 0) sr.UserId = u.UserId;
		sr.RoleId = u.RoleId;
		sr.FirstName ??= u.FirstName;
		sr.LastName ??= u.LastName;
		sr.ReferralCode = u.ReferralCode;
		sr.LoyaltyPoints = u.LoyaltyPoints;
		var tier = r.St.LoyaltyTiers.FirstOrDefault(x => u.LoyaltyPoints >= x.PointsMin && u.LoyaltyPoints <= x.PointsMax);
		sr.LoyaltyLevel = tier?.Name ?? "";
		sr.LoyaltyColor = tier?.ColorCode;
	}

	public static T Ok<T>(Action<T> pFill = null) where T : ISvcReturn, new()
	{
		var t = new T { Success = true, Status = "Success", SubStatus = "Success", Message = "" };
		pFill?.Invoke(t);
		return t;
	}

	public static T Fail<T>(string pMessage, string pStatus = "Failure", string pSubStatus = null) where T : ISvcReturn, new()
	{
		return new T { Success = false, Status = pStatus, SubStatus = pSubStatus ?? pStatus, Message = pMessage };
	}

	static async Task Page(HttpContext ctx, string pTitle, string pBody)
	{
		ctx.Response.ContentType = "text/html; charset=utf-8";
		await ctx.Response.WriteAsync($"<!DOCTYPE html><html><head><title>{pTitle}</title></head><body><h1>{pTitle}</h1>{pBody}</body></html>");
	}

	/// <summary>Plain pages and answers that stand in for the portal, PayPal, reCAPTCHA and Maps.</summary>
	static void MapPages(WebApplication app, Store store)
	{
		app.MapGet("/", () => Results.Text("BookItSvc stand-in"));
		app.MapGet("/paypal/checkout", (HttpContext ctx) => Page(ctx, "PayPal checkout",
			$"<p>Payment {ctx.Request.Query["paymentId"]}</p><a id=\"approve\" href=\"/paypal/return?paymentId={ctx.Request.Query["paymentId"]}&token={ctx.Request.Query["token"]}&PayerID=PAYER{store.NextId()}\">Approve</a> <a id=\"cancel\" href=\"/paypal/cancel?token={ctx.Request.Query["token"]}\">Cancel</a>"));
		app.MapGet("/paypal/{result}", (string result, HttpContext ctx) => Page(ctx, "PayPal " + result, ""));
		app.MapGet("/portal/{**path}", (string path, HttpContext ctx) => Page(ctx, "Portal", $"<p>{System.Net.WebUtility.HtmlEncode(path + ctx.Request.QueryString)}</p>"));
		app.MapGet("/Book/{**path}", (string path, HttpContext ctx) => Page(ctx, "Booking", $"<p>{System.Net.WebUtility.HtmlEncode(path + ctx.Request.QueryString)}</p>"));
		// Only the response value in the query string is read, and any non-empty one counts as
		// success; the secret is ignored and no token is verified. Google's siteverify takes
		// secret and response as POST parameters and answers false for a token it did not issue.
		app.MapMethods("/recaptcha/api/siteverify", new[] { "GET", "POST" }, (HttpContext ctx) =>
		{
			var ok = !string.IsNullOrEmpty(ctx.Request.Query["response"]);
			if (ok) lock (store.Sync) store.CaptchaTokens.Add(ctx.Request.Query["response"]);
			return Results.Json(new { success = ok, challenge_ts = DateTime.UtcNow.ToString("o"), hostname = "127.0.0.1" });
		});
		// Typed as Maps types it: a postal code for a postal-code lookup, else a street address followed, as Maps
		// does, by the broader city result with its own (central) coordinates.
		app.MapGet("/maps/api/geocode/json", (HttpContext ctx) =>
		{
			// The address, postal code or coordinates asked for are never read: only whether the
			// components filter starts with postal_code, so every lookup answers the same Toronto
			// address. The Geocoding API resolves the query it is given.
			bool postal = ctx.Request.Query["components"].ToString().StartsWith("postal_code");
			var results = new JArray(new JObject
			{
				["types"] = new JArray(postal ? "postal_code" : "street_address"),
				["formatted_address"] = "1 Main Street, Toronto, ON M5V 1A1, Canada",
				["address_components"] = new JArray(
					new JObject { ["long_name"] = "Toronto", ["short_name"] = "Toronto", ["types"] = new JArray("locality") },
					new JObject { ["long_name"] = "Ontario", ["short_name"] = "ON", ["types"] = new JArray("administrative_area_level_1") },
					new JObject { ["long_name"] = "Canada", ["short_name"] = "CA", ["types"] = new JArray("country") },
					new JObject { ["long_name"] = "M5V 1A1", ["short_name"] = "M5V 1A1", ["types"] = new JArray("postal_code") }),
				["geometry"] = new JObject { ["location"] = new JObject { ["lat"] = 43.6426, ["lng"] = -79.3871 } }
			});
			if (!postal)
			{
				results.Add(new JObject
				{
					["types"] = new JArray("locality", "political"),
					["formatted_address"] = "Toronto, ON, Canada",
					["address_components"] = new JArray(new JObject { ["long_name"] = "Toronto", ["short_name"] = "Toronto", ["types"] = new JArray("locality") }),
					["geometry"] = new JObject { ["location"] = new JObject { ["lat"] = 43.6532, ["lng"] = -79.3832 } }
				});
			}
			return Results.Text(new JObject { ["status"] = "OK", ["results"] = results }.ToString(), "application/json");
		});
		// Whatever origins and destinations are asked for, the answer has one row with one element
		// of 5000 metres and 600 seconds. The Distance Matrix API returns a row for each origin
		// and an element for each destination.
		app.MapGet("/maps/api/distancematrix/json", () => Results.Text(new JObject
		{
			["status"] = "OK",
			["rows"] = new JArray(new JObject { ["elements"] = new JArray(new JObject { ["status"] = "OK", ["distance"] = new JObject { ["text"] = "5 km", ["value"] = 5000 }, ["duration"] = new JObject { ["text"] = "10 mins", ["value"] = 600 } }) })
		}.ToString(), "application/json"));
	}
}
