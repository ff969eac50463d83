// Stand-in of the SignalR 2 chat hub "LannenixHub": the classic protocol subset the Microsoft.AspNet.SignalR.Client 2.4 client uses (serverSentEvents, longPolling).
using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelleLio.Models.Models;

namespace Server;

public static class Hub
{
	class Conn
	{
		public string Id;
		public long UserId;
		public string HubName = "LannenixHub";
		public bool Online;
		public long Seq;
		public HttpContext Stream;
		public readonly Channel<JToken> Outbox = Channel.CreateUnbounded<JToken>();
	}

	static readonly ConcurrentDictionary<string, Conn> mConns = new ConcurrentDictionary<string, Conn>();

	public static void Map(WebApplication app, Store store)
	{
		app.MapGet("/signalr/negotiate", (HttpContext ctx) =>
		{
			var user = store.AccountByName(ctx.Request.Headers["username"].ToString());
			var id = Guid.NewGuid().ToString();
			var c = new Conn { Id = id, UserId = user?.User.UserId ?? 0 };
			var hubs = ctx.Request.Query["connectionData"].ToString();
			if (hubs.StartsWith("[")) c.HubName = JArray.Parse(hubs).FirstOrDefault()?["name"]?.ToString() ?? c.HubName;
			mConns[id] = c;
			// The ConnectionToken here is the bare connection id, where a SignalR 2 server sends a
			// protected token. TryWebSockets is fixed at false, so the client only chooses between
			// server-sent events and long polling.
			return Results.Text(new JObject
			{
				["Url"] = "/signalr", ["ConnectionToken"] = id, ["ConnectionId"] = id, ["KeepAliveTimeout"] = 20.0, ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0,
				["TryWebSockets"] = false, ["ProtocolVersion"] = ctx.Request.Query["clientProtocol"].ToString() is { Length: > 0 } p ? p : "1.5", ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
			}.ToString(Formatting.None), "application/json");
		});
		app.MapGet("/signalr/connect", (HttpContext ctx) => Connect(ctx, true));
		app.MapGet("/signalr/reconnect", (HttpContext ctx) => Connect(ctx, false));
		app.MapPost("/signalr/connect", (HttpContext ctx) => Connect(ctx, true));
		app.MapPost("/signalr/reconnect", (HttpContext ctx) => Connect(ctx, false));
		app.MapPost("/signalr/poll", (HttpContext ctx) => Poll(ctx));
		// Start answers "started" without looking up the connection token, unlike a SignalR 2
		// server, which rejects an unknown connection.
		app.MapGet("/signalr/start", () => Results.Text("{\"Response\":\"started\"}", "application/json"));
		app.MapGet("/signalr/ping", () => Results.Text("{\"Response\":\"pong\"}", "application/json"));
		app.MapPost("/signalr/abort", (HttpContext ctx) =>
		{
			if (Find(ctx) is Conn c) Drop(c);
			return Results.Text("", "text/plain");
		});
		app.MapPost("/signalr/send", async (HttpContext ctx) =>
		{
			var c = Find(ctx);
			var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
			var data = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(body).TryGetValue("data", out var d) ? d.ToString() : body;
			var msg = JObject.Parse(data);
			var reply = new JObject { ["I"] = msg["I"]?.ToString() };
			if (c == null) reply["E"] = "Unknown connection.";
			else
			{
				// An exception's own message always goes back to the client in E, whereas a
				// SignalR 2 server sends a generic error unless detailed errors are enabled.
				try
				{
					lock (store.Sync)
					{
						var r = Invoke(store, c, msg["M"]?.ToString(), (JArray)msg["A"] ?? new JArray());
						if (r != null) reply["R"] = r;
					}
				}
				catch (Exception ex) { reply["E"] = ex.Message; }
			}
			return Results.Text(reply.ToString(Formatting.None), "application/json");
		});
	}

	static Conn Find(HttpContext ctx)
	{
		return mConns.TryGetValue(ctx.Request.Query["connectionToken"].ToString(), out var c) ? c : null;
	}

	static JObject Envelope(Conn c, IEnumerable<JToken> pMessages, bool pInit = false)
	{
		var o = new JObject { ["C"] = "d-" + Interlocked.Increment(ref c.Seq), ["M"] = new JArray(pMessages) };
		if (pInit) o["S"] = 1;
		return o;
	}

	static async Task Connect(HttpContext ctx, bool pInit)
	{
		var c = Find(ctx);
		if (c == null) { ctx.Response.StatusCode = 400; return; }
		if (ctx.Request.Query["transport"] == "longPolling")
		{
			ctx.Response.ContentType = "application/json";
			await ctx.Response.WriteAsync(Envelope(c, Array.Empty<JToken>(), true).ToString(Formatting.None));
			return;
		}
		ctx.Response.ContentType = "text/event-stream";
		ctx.Response.Headers.CacheControl = "no-cache";
		c.Stream = ctx;
		var ct = ctx.RequestAborted;
		try
		{
			await ctx.Response.WriteAsync("data: initialized\n\n", ct);
			await ctx.Response.WriteAsync("data: " + Envelope(c, Array.Empty<JToken>(), pInit).ToString(Formatting.None) + "\n\n", ct);
			await ctx.Response.Body.FlushAsync(ct);
			while (!ct.IsCancellationRequested && mConns.ContainsKey(c.Id))
			{
				using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
				wait.CancelAfter(TimeSpan.FromSeconds(10));
				var batch = new List<JToken>();
				try
				{
					await c.Outbox.Reader.WaitToReadAsync(wait.Token);
					while (c.Outbox.Reader.TryRead(out var m)) batch.Add(m);
				}
				catch (OperationCanceledException) when (!ct.IsCancellationRequested) { }
				await ctx.Response.WriteAsync("data: " + (batch.Count > 0 ? Envelope(c, batch).ToString(Formatting.None) : "{}") + "\n\n", ct);
				await ctx.Response.Body.FlushAsync(ct);
			}
		}
		catch (OperationCanceledException) { }
		if (c.Stream == ctx && mConns.ContainsKey(c.Id)) Drop(c);
	}

	static async Task Poll(HttpContext ctx)
	{
		var c = Find(ctx);
		if (c == null) { ctx.Response.StatusCode = 400; return; }
		var batch = new List<JToken>();
		using var wait = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted);
		wait.CancelAfter(TimeSpan.FromSeconds(30));
		try
		{
			await c.Outbox.Reader.WaitToReadAsync(wait.Token);
			while (c.Outbox.Reader.TryRead(out var m)) batch.Add(m);
		}
		catch (OperationCanceledException) { }
		ctx.Response.ContentType = "application/json";
		await ctx.Response.WriteAsync(Envelope(c, batch).ToString(Formatting.None));
	}

	static void Drop(Conn c)
	{
		mConns.TryRemove(c.Id, out _);
		c.Outbox.Writer.TryComplete();
		if (c.Online && !mConns.Values.Any(x => x.UserId == c.UserId && x.Online))
			Broadcast(mConns.Values.Where(x => x.UserId != c.UserId), "NotifyOffline", c.UserId);
	}

	static void Broadcast(IEnumerable<Conn> pTo, string pMethod, params object[] pArgs)
	{
		foreach (var c in pTo)
			c.Outbox.Writer.TryWrite(new JObject { ["H"] = c.HubName, ["M"] = pMethod, ["A"] = JArray.FromObject(pArgs) });
	}

	/// <summary>Users who belong to the chat of an appointment or a consultation.</summary>
	static HashSet<long> Members(Store st, BIChat chat)
	{
		var set = new HashSet<long>();
		var a = st.Appointments.FirstOrDefault(x => chat.AppointmentId.HasValue && x.AppointmentId == chat.AppointmentId.Value);
		if (a != null) { set.Add(a.CustomerId); set.Add(a.EmployeeId); }
		var c = st.Consultations.FirstOrDefault(x => chat.ConsultId.HasValue && x.ServiceConsultationId == chat.ConsultId.Value);
		if (c != null) { set.Add(c.Customer?.UserId ?? 0); foreach (var e in c.Employees ?? new List<BIEmployee>()) set.Add(e.EmployeeId); }
		return set;
	}

	static JToken Invoke(Store st, Conn c, string pMethod, JArray pArgs)
	{
		switch (pMethod)
		{
			case "CtxIsOnline":
				return mConns.TryGetValue(pArgs[0].ToString(), out var other) && other.Online;
			case "IsOnline":
				var user = pArgs[0].ToObject<long>();
				return mConns.Values.Any(x => x.UserId == user && x.Online);
			case "Connect":
				if (c.UserId == 0) throw new InvalidOperationException("Unknown user.");
				var was = mConns.Values.Any(x => x.UserId == c.UserId && x.Online);
				c.Online = true;
				if (!was) Broadcast(mConns.Values.Where(x => x.UserId != c.UserId), "NotifyOnline", c.UserId);
				return null;
			case "Disconnect":
				c.Online = false;
				if (!mConns.Values.Any(x => x.UserId == c.UserId && x.Online))
					Broadcast(mConns.Values.Where(x => x.UserId != c.UserId), "NotifyOffline", c.UserId);
				return null;
			case "SendGroup":
				var chat = pArgs[0].ToObject<BIChat>();
				var members = Members(st, chat);
				if (!members.Contains(c.UserId)) throw new InvalidOperationException("Not a member of this chat.");
				chat.SentById = c.UserId;
				chat.SentOn = DateTime.Now;
				chat.CompanyId = st.Company.CompanyId;
				chat.HasBinaryContent = !string.IsNullOrEmpty(chat.BinaryContent);
				st.Chats.Add(chat);
				st.Consultations.FirstOrDefault(x => x.ServiceConsultationId == chat.ConsultId)?.Messages.Add(chat);
				Broadcast(mConns.Values.Where(x => members.Contains(x.UserId)), "broadcastMessage", chat);
				return null;
			default:
				throw new InvalidOperationException($"Hub method {pMethod} is not served.");
		}
	}
}
