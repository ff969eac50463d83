/*
 * Tests the shared core against the app's local database, its saved-login store, its password
 * rules and its web client. The database tests use ids in the 990xxx range and delete what they
 * insert in finally blocks. The company test instead copies the fixture server's company 212 into
 * the local tables. The web tests point the client at FakeService, a loopback HttpListener that
 * records each request and replies from a list of scripted answers. They put the global auth,
 * token and endpoint back afterwards. The class is in the "app" xUnit collection, so its tests
 * never run in parallel with the other tests on the same app.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using BookItCore.AppLocalization;
using Newtonsoft.Json.Linq;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.Interfaces;
using SharedCore.WebServices;
using TelleLio.AndroidNS;
using TelleLio.Models.Models;
using Xunit;

namespace TelleLio.Tests
{
	/// <summary>The shared core: local data, saved logins, password rules and the web client's session handling.</summary>
	[Collection("app")]
	public class CoreTests
	{
		readonly AppFixture mFixture;

		public CoreTests(AppFixture pFixture)
		{
			mFixture = pFixture;
		}

		[Fact]
		public async Task UserIsSavedAndReadBackWithItsChildren()
		{
			var users = await APPUserService.NewService();
			var locations = await APPCompanyLocationService.NewService();
			var services = await APPServiceService.NewService();
			// The location and service are saved before the user. The user object sets no home
			// location, yet the test expects 990101, its company 990212's only location, to come
			// back as HomeLocation.
			await locations.InsertOrReplace(new APPCompanyLocation { LocationId = 990101, CompanyId = 990212, LocationName = "Test" });
			var svc = new APPService { ServiceId = 990102, CompanyId = 990212, Name = "Test cut" };
			await services.InsertOrReplace(svc);
			var user = new APPUser
			{
				UserId = 990100, CompanyId = 990212, RoleId = 1, FirstName = "Core", Address = new APPAddress { AddressId = 990103, City = "Toronto" },
				Allergies = new List<APPUserAllergy> { new APPUserAllergy { AllergyId = 990104, AllergyDesc = "Nuts" }, new APPUserAllergy { AllergyId = 990105, AllergyDesc = "Latex" } },
				Notes = new List<APPUserNote> { new APPUserNote { NoteId = 990106, UserId = 990100, Note = "Prefers mornings" } },
				FavoriteServices = new List<APPService> { svc }
			};
			try
			{
				// One call saves the user with its address, allergies, notes and favorite
				// services; GetWithChildren reads all of them back.
				await users.InsertOrUpdateUserData(user);
				var back = await users.GetWithChildren(990100);
				Assert.Equal("Toronto", back.Address.City);
				Assert.Equal(990101, back.HomeLocation.LocationId);
				// Allergy ids are compared after sorting, because the order in which they are read
				// back is not part of the check.
				Assert.Equal(new long[] { 990104, 990105 }, back.Allergies.Select(x => x.AllergyId).OrderBy(x => x));
				Assert.Equal("Prefers mornings", Assert.Single(back.Notes).Note);
				Assert.Equal(990102, Assert.Single(back.FavoriteServices).ServiceId);

				// A later save with a shorter allergy list removes the missing one; the saved home location and favorites stay.
				back.Allergies.RemoveAll(x => x.AllergyId == 990105);
				// A new user object carries only the address and the one remaining allergy. The
				// asserts below show that the allergy list is replaced, while the home location
				// and the favorite link saved earlier are kept.
				await users.InsertOrUpdateUserData(new APPUser { UserId = 990100, CompanyId = 990212, RoleId = 1, Address = back.Address, Allergies = back.Allergies });
				back = await users.GetWithChildren(990100);
				Assert.Equal(990104, Assert.Single(back.Allergies).AllergyId);
				Assert.Equal(990101, back.HomeLocationId);
				Assert.Single(back.FavoriteServices);
			}
			finally
			{
				// Children are removed before the user row. Favorites are emptied through
				// UpdateWithChildren so their links go before the user, its address, the location
				// and the service are deleted.
				var allergies = await APPUserAllergyService.NewService();
				await allergies.DeleteAll(await allergies.Get<long>(x => x.UserId == 990100));
				await (await APPUserNoteService.NewService()).Delete(user.Notes[0]);
				user.FavoriteServices = new List<APPService>();
				await users.UpdateWithChildren(user);
				await users.Delete(user);
				await (await APPAddressService.NewService()).Delete(user.Address);
				await locations.Delete(new APPCompanyLocation { LocationId = 990101 });
				await services.Delete(svc);
			}
		}

		[Fact]
		public async Task CompanyIsSavedWithItsLocationsAndServices()
		{
			// The fake server's company, locations and services are written into the local
			// database through the data services' update methods for company 212.
			var store = mFixture.Server.Store;
			var companies = await APPCompanyService.NewService();
			var locations = await APPCompanyLocationService.NewService();
			var services = await APPServiceService.NewService();
			await companies.UpdateCompany(new BICompanyReturn { Company = store.Company, CurrencySymbol = "$" });
			await locations.UpdateCompanyLocations(store.Company.Locations, 212);
			await services.UpdateCompanyServices(store.Services, 212);
			// Saving the locations again (as each company refresh does) keeps the services linked to them.
			await locations.UpdateCompanyLocations(store.Company.Locations, 212);

			var company = await companies.GetWithChildren(212);
			Assert.Equal(store.Company.CompanyName, company.CompanyName);
			Assert.Equal(store.Company.Address.City, company.Address.City);
			var saved = await locations.GetAllWithChildren(x => x.CompanyId == 212);
			Assert.Equal(store.Company.Locations.Select(x => x.LocationId).OrderBy(x => x), saved.Select(x => x.LocationId).OrderBy(x => x));
			foreach (var loc in saved)
			{
				// For each saved location, its linked services must be exactly the store services
				// whose LocationIds include that location. Both sides are compared as sorted ids.
				Assert.Equal(store.Services.Where(s => s.LocationIds.Contains(loc.LocationId)).Select(s => s.ServiceId).OrderBy(x => x), loc.Services.Select(s => s.ServiceId).OrderBy(x => x));
			}
			var first = store.Services[0];
			// The same links are checked from the service side: the first store service must read
			// back with locations matching its LocationIds.
			Assert.Equal(first.LocationIds.OrderBy(x => x), (await services.GetWithChildren(first.ServiceId)).Locations.Select(x => x.LocationId).OrderBy(x => x));
		}

		/// A form's synced answer id goes to that form's stored photos only, not to another form's photos for the same question.
		[Fact]
		public async Task FormAnswerIdGoesToItsOwnPhotosOnly()
		{
			var photos = await APPFormContentPhotosService.NewService();
			var forms = await APPFormService.NewService();
			// Photo rows go in for two form data ids, 990301 and 990302, under the same question
			// 990303.
			await photos.UpdatePhotosForQuestion(990301, 990303, 0, new List<string> { "photo-a" });
			await photos.UpdatePhotosForQuestion(990302, 990303, 0, new List<string> { "photo-b" });
			try
			{
				var data = new BIFormData { Id = 990301, UserId = 990100 };
				data.Content.Add(new BIFormContent { QuestionId = 990303, AnswerId = 77 });
				// Syncing form data 990301 with answer 77 for question 990303 must set AnswerId on
				// the 990301 photo row only. The 990302 row keeps 0.
				await forms.UpdateUserForms(new BIForm { FormId = 990300, FormData = new List<BIFormData> { data } }, 990100);
				Assert.Equal(77, (await photos.Get(x => x.FormDataId == 990301)).AnswerId);
				Assert.Equal(0, (await photos.Get(x => x.FormDataId == 990302)).AnswerId);
			}
			finally
			{
				await photos.DeleteAll(await photos.Get<long>(x => x.QuestionId == 990303, x => x.Index));
				var contents = await APPFormContentService.NewService();
				await contents.DeleteAll(await contents.Get<long>(x => x.FormDataId == 990301, x => x.Sequence));
				await forms.DeleteAll(await forms.Get<long>(x => x.FormId == 990300, x => x.FormDataId));
			}
		}

		/// A required follow-up that the form wizard shows through its grandparent's trigger answer must be answered before submit.
		[Fact]
		public void RequiredFollowUpShownByItsGrandparentBlocksSubmit()
		{
			// Question 1 is answered "Yes", which jumps to 2, and 2 jumps on to 3. Question 3 is
			// required and has no answer. CanSubmit is false until question 3 gets one, as the two
			// asserts show.
			var questions = new List<APPFormContent>
			{
				new APPFormContent { QuestionId = 1, QuestionType = "Question", JumpTo = 2, JumpOnAnswer = "Yes", PostedAnswer = new List<string> { "Yes" } },
				new APPFormContent { QuestionId = 2, QuestionType = "Answer", JumpTo = 3 },
				new APPFormContent { QuestionId = 3, QuestionType = "Answer", IsRequired = true },
			};
			// The null delegate is cast so the compiler can pick the constructor overload. The
			// form is marked writable.
			var form = new FormHelper((FormWizardDelegate)null, new APPForm { CanWrite = true }, questions, false);
			Assert.False(form.CanSubmit());
			questions[2].PostedAnswer = new List<string> { "Done" };
			Assert.True(form.CanSubmit());
		}

		[Fact]
		public void LoginIsKeptAndClearedAndThePasswordHashed()
		{
			// This LocalAuth uses its own name, "coretests", not the package name that the app's
			// login uses elsewhere in this file. Its credentials are deleted first so earlier runs
			// leave nothing behind.
			var auth = new LocalAuth("coretests");
			auth.DeleteCredentials();
			auth.SaveCredentials("core@example.com", "Secret1A", 212, "device-1", 1080, "Android", new APPUser { UserId = 990200, RoleId = 1, AuthToken = "tok-1" }, 1, "Sample Studio");
			// A fresh instance reads the saved account back, so the credentials outlive the object
			// that wrote them.
			var kept = new LocalAuth("coretests");
			Assert.True(kept.IsLoggedIn());
			Assert.Equal(("core@example.com", "Secret1A", 990200L, 212L, "tok-1"), (kept.UserName, kept.ClearPassword, kept.UserId, kept.CompanyId, kept.Token));
			// Password holds only the hash, while ClearPassword holds the typed text. The hash of
			// "abc" is pinned to a fixed hex value, and a blank-only password is expected to give
			// an empty hash.
			Assert.Equal(LocalAuth.HashPassword("Secret1A"), kept.Password);
			Assert.Equal("ba7636373b41d9e2f21ad155e806639ad2ece9a3b7841b1c721466f4d865d212", LocalAuth.HashPassword("abc"));
			Assert.Equal("", LocalAuth.HashPassword(" "));

			// LogOutAllAccounts ends the current login: a fresh instance is not logged in and has
			// no user name. The saved account for 212 and that email still reports logged in by
			// lookup. Only DeleteCredentials for it brings the saved count to 0.
			kept.LogOutAllAccounts();
			Assert.False(new LocalAuth("coretests").IsLoggedIn());
			Assert.Null(new LocalAuth("coretests").UserName);
			Assert.True(kept.IsLoggedIn(212, "core@example.com"));
			kept.DeleteCredentials(212, "core@example.com");
			Assert.Equal(0, kept.NumberOfAccountsSaved());
		}

		[Theory]
		[InlineData("Abcdefg1", "Abcdefg1", null)]
		[InlineData("Abc1", "Abc1", nameof(Messages.usr_register_password_error_min))]
		[InlineData("Abcdefgh", "Abcdefgh", nameof(Messages.usr_register_password_error_digit))]
		[InlineData("abcdefg1", "abcdefg1", nameof(Messages.usr_register_password_error_uppercase))]
		[InlineData("abc", "Abcdefg1", nameof(Messages.usr_register_passwordNotMatch))]
		public void PasswordRules(string pPassword, string pConfirm, string pMessage)
		{
			// Each row gives the password, the confirmation and the expected Messages property
			// name, or null when the pair is valid. "abc" would also break the length, digit and
			// uppercase rules, yet the mismatch message is expected, so the mismatch is reported
			// ahead of them.
			var ret = PasswordHelper.ValidatePassword(pPassword, pConfirm);
			Assert.Equal(pMessage == null, ret.Success);
			// The expected text is read from the static Messages property by reflection, so it
			// follows the current localized text. Success comes with an empty message.
			Assert.Equal(pMessage == null ? "" : typeof(Messages).GetProperty(pMessage).GetValue(null), ret.Message);
		}

		[Fact]
		public async Task RequestIsWrappedWithAuthHeadersAndResentOnceWhenTheTokenExpired()
		{
			var auth = new LocalAuth((Xamarin.Auth.Account)null) { UserName = "core@example.com", Password = LocalAuth.HashPassword("Secret1A"), CompanyId = 990212, UserId = 990300, Token = "tok-old", DeviceWidth = "1080", DeviceType = "Android" };
			// BookItApp.Auth and WebServiceBase.AuthToken are statics shared by the whole app.
			// Both are saved here and restored in finally.
			var (oldAuth, oldToken) = (BookItApp.Auth, WebServiceBase.AuthToken);
			using var service = new FakeService();
			try
			{
				BookItApp.Auth = auth;
				// With the static token empty, the first request's Token header is "tok-old" from
				// auth, as asserted below.
				WebServiceBase.AuthToken = "";
				// Only the first GetAppointments call gets TokenExpired, with "tok-new" in the
				// response header. The answer is removed once it is used, so the retry gets the
				// default success.
				service.Answers.Add(("GetAppointments", "{\"Success\":false,\"Status\":\"TokenExpired\",\"UserId\":990300}", "tok-new"));
				var ret = await WebHandler.Instance.GetAppointments(auth);

				Assert.True(ret.Success);
				var calls = service.CallsTo("GetAppointments");
				// Exactly two calls are expected: the expired one and a single retry with the new
				// token.
				Assert.Equal(2, calls.Count);
				var (_, headers, body) = calls[0];
				// The body has a single property, named after the method plus "Request". It
				// carries the user name, the hashed password and the company id.
				var inner = (JObject)Assert.Single(body.Properties().Where(p => p.Name == "GetAppointmentsRequest")).Value;
				Assert.Single(body.Properties());
				Assert.Equal(("core@example.com", auth.Password, 990212L), ((string)inner["UserName"], (string)inner["Password"], (long)inner["CompanyId"]));
				Assert.Equal(("tok-old", "1080", "Android"), (headers["Token"], headers["DeviceWidth"], headers["DeviceType"]));
				Assert.False(string.IsNullOrEmpty(headers["Device"]));
				Assert.NotNull(headers["AppVersion"]);
				Assert.Equal("tok-new", calls[1].Headers["Token"]);
			}
			finally
			{
				(BookItApp.Auth, WebServiceBase.AuthToken) = (oldAuth, oldToken);
			}
		}

		[Fact]
		public async Task UnauthorizedAnswerLogsOut()
		{
			// The test starts logged out so the app's own saved login, stored under its package
			// name, can be replaced with test user 990400.
			Steps.LogOut();
			var appAuth = new LocalAuth(Android.App.Application.Context.PackageName);
			var oldAuth = BookItApp.Auth;
			appAuth.DeleteCredentials();
			appAuth.SaveCredentials("core@example.com", "Secret1A", 212, "device-1", 1080, "Android", new APPUser { UserId = 990400, RoleId = 1, AuthToken = "tok-1" }, 1, "Sample Studio");
			using (var service = new FakeService())
			{
				try
				{
					BookItApp.Auth = new LocalAuth(Android.App.Application.Context.PackageName);
					// An Unauthorized answer must bring up the relogin error. Tapping its button
					// must send Logout, open the login screen and clear the stored logged-in flag.
					service.Answers.Add(("GetAppointments", "{\"Success\":false,\"Status\":\"Unauthorized\"}", null));
					await WebHandler.Instance.GetAppointments(BookItApp.Auth);
					AndroidHost.WaitIdle();
					Assert.Contains(Messages.common_error_relogin_credentials_not_matching, AndroidHost.Screen());
					AndroidHost.Tap("button1");
					// Logout arrives after the tap, so this polls up to 50 times at 100 ms, about
					// 5 s, before asserting.
					for (int i = 0; i < 50 && service.CallsTo("Logout").Count == 0; i++)
					{
						Thread.Sleep(100);
					}
					Assert.NotEmpty(service.CallsTo("Logout"));
					Assert.IsType<LoginActivity>(AndroidHost.Current);
					Assert.False(TelleLio.AndroidNS.Helpers.StaticPreferences.IsUserLoggedIn(Android.App.Application.Context));
				}
				finally
				{
					appAuth.DeleteCredentials();
					BookItApp.Auth = oldAuth;
				}
			}
		}

		/// <summary>A backend on 127.0.0.1 that records each call and answers it with the first answer listed for its method, else plain success.</summary>
		sealed class FakeService : IDisposable
		{
			readonly HttpListener mListener = new HttpListener();
			readonly string mOldEndpoint = SharedConfig.DevServiceEndpoint;
			/// <summary>
			/// Every request received, in arrival order. Serve runs on a pool thread, so reads and
			/// writes take a lock on this list.
			/// </summary>
			readonly List<(string Method, NameValueCollection Headers, JObject Body)> Calls = new List<(string, NameValueCollection, JObject)>();
			public List<(string Method, NameValueCollection Headers, JObject Body)> CallsTo(string pMethod) { lock (Calls) { return Calls.Where(c => c.Method == pMethod).ToList(); } }
			/// <summary>
			/// Scripted replies matched by method name, each used once. A non-null Token is sent
			/// back as the Token response header.
			/// </summary>
			public readonly List<(string Method, string Json, string Token)> Answers = new List<(string, string, string)>();

			public FakeService()
			{
				// Port 0 lets the OS pick a free loopback port. The probe is stopped so the
				// HttpListener can take that port for its prefix.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
				probe.Stop();
				mListener.Prefixes.Add(url);
				mListener.Start();
				Task.Run(Serve);
				// The app's dev endpoint now points here. Each call's method name ends up as the
				// last URL segment.
				SharedConfig.DevServiceEndpoint = url + "BookItSvc.svc/";
				ResetClient();
			}

			// The app's shared HttpClient keeps the endpoint it was made with, as on a device; drop it so the next call makes a new one.
			static void ResetClient() => typeof(WebServiceBase).GetField("_client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

			async Task Serve()
			{
				while (mListener.IsListening)
				{
					var ctx = await mListener.GetContextAsync();
					var body = JObject.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync());
					// The last segment is the method name: ".../BookItSvc.svc/GetAppointments"
					// gives "GetAppointments".
					var method = ctx.Request.Url.Segments.Last().Trim('/');
					(string Method, string Json, string Token) answer;
					lock (Calls)
					{
						Calls.Add((method, ctx.Request.Headers, body));
						// When nothing matches, FirstOrDefault on the value tuple gives all nulls.
						// Remove then takes nothing out, and the null Json falls back to plain
						// success below.
						answer = Answers.FirstOrDefault(a => a.Method == method);
						Answers.Remove(answer);
					}
					answer.Json ??= "{\"Success\":true,\"Status\":\"Success\"}";
					if (answer.Token != null)
					{
						ctx.Response.Headers["Token"] = answer.Token;
						// tok_user carries the current auth's user id along with the new token.
						ctx.Response.Headers["tok_user"] = BookItApp.Auth?.UserId.ToString();
					}
					var bytes = System.Text.Encoding.UTF8.GetBytes(answer.Json);
					ctx.Response.ContentType = "application/json";
					await ctx.Response.OutputStream.WriteAsync(bytes);
					ctx.Response.Close();
				}
			}

			public void Dispose()
			{
				// The previous endpoint is restored and the client dropped again, so later calls
				// build a client for it. A Stop after disposal is ignored.
				SharedConfig.DevServiceEndpoint = mOldEndpoint;
				ResetClient();
				try { mListener.Stop(); } catch (ObjectDisposedException) { }
			}
		}
	}
}
