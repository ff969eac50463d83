// Backend stand-in: forms and answers, posts and uploads, chats, consultations, activity, feedback, vehicle status.
using Microsoft.AspNetCore.Http;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;

namespace Server;

public static partial class Api
{
	static string FileB64(Req r)
	{
		var f = r.Form?.Files.GetFile("pData");
		if (f == null) return null;
		using var ms = new MemoryStream();
		f.CopyTo(ms);
		return Convert.ToBase64String(ms.ToArray());
	}

	static BIPost PostView(Req r, BIPost p, int pResType)
	{
		var v = Copy(p);
		v.IsPurchased = r.St.PostPurchases.Contains((r.UserId, p.PostId));
		v.IsLocked = (p.Price ?? 0) > 0 && !v.IsPurchased;
		v.SubTotal = p.Price ?? 0;
		v.Tax = Math.Round(v.SubTotal * r.St.Company.TaxPercent / 100m, 2);
		v.FinalPrice = v.SubTotal + v.Tax;
		if (v.IsLocked) v.Resources.ForEach(x => x.FileDataB64 = null);
		return v;
	}

	public static long UnreadFor(Store st, long pUser, long? pAppt)
	{
		var mine = st.Appointments.Where(a => (a.CustomerId == pUser || a.EmployeeId == pUser) && (pAppt == null || a.AppointmentId == pAppt)).Select(a => a.AppointmentId).ToHashSet();
		return st.Chats.Count(c => c.AppointmentId.HasValue && mine.Contains(c.AppointmentId.Value) && c.SentById != pUser && c.SentOn > st.LastRead.GetValueOrDefault($"{pUser}:{c.AppointmentId}"));
	}

	static CustomerForm MyForm(Req r, long pDataId)
	{
		return r.St.CustomerForms.FirstOrDefault(f => f.Data.Id == pDataId && (f.Ext.CustomerId == r.UserId || r.Acc.User.RoleId != 1));
	}

	static BIFormReturn FormRet(Store st, CustomerForm f)
	{
		var form = Copy(st.Forms.First(x => x.FormId == f.Ext.FormId));
		form.FormData = new List<BIFormData> { f.Data };
		return Ok<BIFormReturn>(x => { x.Form = form; x.Images = f.Images; });
	}

	static BIServiceConsultationReturn ConsultRet(BIServiceConsultation c) { return Ok<BIServiceConsultationReturn>(x => x.Consultations = new List<BIServiceConsultation> { c }); }

	static void MapContent()
	{
		On("GetCustomerForms", r => Ok<BIFormExtListReturn>(x => x.Items = r.St.CustomerForms.Where(f => f.Ext.CustomerId == (r.L("CustomerId") != 0 ? r.L("CustomerId") : r.UserId)).Select(f => f.Ext).ToList()));
		On("GetFormWithData", r =>
		{
			var f = MyForm(r, r.L("FormDataId"));
			return f == null ? Fail<BIFormReturn>("The form was not found.", "NotFound") : FormRet(r.St, f);
		});
		On("GetFormsForSignup", r => r.St.Forms.Where(f => f.FormType == "Signup" && r.L("CompanyId") == r.St.SignupCompanyId).Select(f => $"{r.St.BaseUrl}portal/form?formId={f.FormId}&session={r.S("SessionGuid")}").ToList(), false);
		On("PostFormAnswers", r =>
		{
			var f = MyForm(r, r.L("FormDataId"));
			if (f == null) return Fail<BIFormReturn>("The form was not found.", "NotFound");
			var posted = r.O<BIForm>("Form")?.FormData?.FirstOrDefault()?.Content ?? new List<BIFormContent>();
			foreach (var q in f.Data.Content)
			{
				var p = posted.FirstOrDefault(x => x.QuestionId == q.QuestionId);
				if (p == null) continue;
				q.PostedAnswer = p.PostedAnswer;
				q.PostedImage = p.PostedImage ?? q.PostedImage;
			}
			f.Data.UpdateDate = DateTime.Now;
			(f.Data.Status, f.Ext.Status) = ("Inprocess", "Started");
			return FormRet(r.St, f);
		});
		On("SubmitForm", r =>
		{
			var f = MyForm(r, r.L("FormDataId"));
			if (f == null) return Fail<BIFormReturn>("The form was not found.", "NotFound");
			var missing = f.Data.Content.Where(q => q.IsRequired && (q.PostedAnswer == null || q.PostedAnswer.All(string.IsNullOrWhiteSpace)) && !f.Images.Any(i => i.AnswerId == q.AnswerId)).ToList();
			if (missing.Count > 0) return Fail<BIFormReturn>("Please answer: " + string.Join(", ", missing.Select(q => q.QuestionDescription)));
			(f.Data.Status, f.Ext.Status) = ("Complete", "Submitted");
			f.Data.SubmitDate = f.Ext.CompletedOn = DateTime.Now;
			r.St.Log(f.Ext.CustomerId ?? 0, "Form", "Submitted " + f.Ext.FormDescription, "", f.Data.Id, "Form");
			return FormRet(r.St, f);
		});
		On("UploadFormImage", r =>
		{
			var answer = r.L("pAnswerId");
			var f = r.St.CustomerForms.FirstOrDefault(x => (x.Ext.CustomerId == r.UserId || r.Acc.User.RoleId != 1) && (x.Data.Id == answer || x.Data.Content.Any(q => q.AnswerId == answer)));
			var data = FileB64(r);
			if (f == null || data == null) return Fail<BIFormReturn>("The image could not be saved.");
			f.Images.RemoveAll(i => i.ImageId == r.L("pImageId") && r.L("pImageId") != 0);
			var img = new BIFormAnswerImage { FormId = f.Ext.FormId, FormDataId = f.Data.Id, ImageId = r.L("pImageId") != 0 ? r.L("pImageId") : r.St.NextId(), AnswerId = answer, AddedOn = DateTime.Now, AddedBy = r.Acc.User, Photo = data };
			f.Images.Add(img);
			var ret = FormRet(r.St, f);
			ret.Images = new List<BIFormAnswerImage> { img }; // the uploaded image, as the app reads Images[0]
			return ret;
		});
		On("GetImagesForAnswer", r =>
		{
			var f = MyForm(r, r.L("FormDataId"));
			if (f == null) return Fail<BIFormReturn>("The form was not found.", "NotFound");
			return Ok<BIFormReturn>(x => x.Images = f.Images.Where(i => r.L("AnswerId") == 0 || i.AnswerId == r.L("AnswerId")).ToList());
		});
		On("GetPosts", r =>
		{
			var page = (int)r.L("Page");
			return Ok<BIPostReturn>(x => x.Posts = r.St.Posts.Where(p => p.PostType == r.L("PostType") && (!p.IsDraft || r.Acc.User.RoleId != 1) && (p.ExpireOn == null || p.ExpireOn > DateTime.Now))
				.OrderByDescending(p => p.CreatedOn).Skip(page * 10).Take(10).Select(p => PostView(r, p, (int)r.L("Type"))).ToList());
		});
		On("GetPostV2", r =>
		{
			var p = r.St.Posts.FirstOrDefault(x => x.PostId == r.L("PostId") && (!x.IsDraft || r.Acc.User.RoleId != 1));
			return p == null ? Fail<BIPostReturn>("The post was not found.", "NotFound") : Ok<BIPostReturn>(x => x.Posts = new List<BIPost> { PostView(r, p, 0) });
		});
		On("GetPostResourcesV2", r =>
		{
			var p = r.St.Posts.FirstOrDefault(x => x.PostId == r.L("PostId"));
			return p == null ? Fail<BIResourceReturn>("The post was not found.", "NotFound") : Ok<BIResourceReturn>(x => x.Resources = PostView(r, p, 0).Resources);
		});
		On("DownloadThumbnailV2", r =>
		{
			var id = r.L("Id");
			var res = r.St.Posts.SelectMany(p => p.Resources).FirstOrDefault(x => x.ResourceId == id) ?? r.St.Posts.FirstOrDefault(p => p.PostId == id)?.Resources.FirstOrDefault();
			return res == null ? Fail<BIResourceReturn>("The file was not found.", "NotFound") : Ok<BIResourceReturn>(x => x.Resources = new List<BIResource> { res });
		});
		Func<Req, BIPost, object> savePost = (r, p) =>
		{
			if (r.Acc.User.RoleId == 1) return Fail<BIPostReturn>("Not allowed.", "Unauthorized");
			p.Title = r.S("Title"); p.ShortDescription = r.S("ShortDescr"); p.Body = r.S("Body"); p.PostType = r.L("PostType"); p.ActivateOn = r.D("ActivateOn"); p.ExpireOn = r.D("ExpireOn");
			p.IsPublic = r.Bo("IsPublic"); p.Price = r["Price"]?.Type == Newtonsoft.Json.Linq.JTokenType.Null ? null : r.M("Price"); p.Code = r.S("Code"); p.Link = r.S("Link"); p.VideoLink = r.S("VideoLink");
			p.PromoDiscount = r["PromoDiscount"] == null || r["PromoDiscount"].Type == Newtonsoft.Json.Linq.JTokenType.Null ? null : r.M("PromoDiscount"); p.PromoDiscountDollar = r.Bo("PromoDiscountIsDollar"); p.IsDraft = r.Bo("IsDraft");
			p.GalleryId = r.L("GalleryId"); p.GalleryName = r.S("GalleryName"); p.UpdatedOn = DateTime.Now; p.UpdatedBy = r.Acc.User.FirstName;
			if (!p.IsDraft && p.PublishedOn == null) { p.PublishedOn = DateTime.Now; p.PublishedBy = r.Acc.User.FirstName; }
			return Ok<BIPostReturn>(x => x.Posts = new List<BIPost> { p });
		};
		On("CreatePost", r =>
		{
			var p = new BIPost { PostId = r.St.NextId(), CompanyId = r.St.Company.CompanyId, CreatedOn = DateTime.Now, CreatedBy = r.Acc.User.FirstName, Resources = new List<BIResource>() };
			var ret = savePost(r, p);
			if (ret is BIPostReturn ok && ok.Success) r.St.Posts.Add(p);
			return ret;
		});
		On("UpdatePost", r =>
		{
			var p = r.St.Posts.FirstOrDefault(x => x.PostId == r.L("PostId"));
			return p == null ? Fail<BIPostReturn>("The post was not found.", "NotFound") : savePost(r, p);
		});
		On("DeletePost", r =>
		{
			if (r.Acc.User.RoleId == 1) return Fail<SvcReturn>("Not allowed.", "Unauthorized");
			return r.St.Posts.RemoveAll(x => x.PostId == r.L("PostId")) == 0 ? Fail<SvcReturn>("The post was not found.", "NotFound") : Ok<SvcReturn>();
		});
		On("UploadFile", r =>
		{
			var data = FileB64(r);
			var p = r.St.Posts.FirstOrDefault(x => x.PostId == r.L("pPostId"));
			if (data == null || p == null || r.Acc.User.RoleId == 1) return Fail<SvcReturn>("The file could not be saved.");
			var f = r.Form.Files.GetFile("pData");
			p.Resources.Add(new BIResource { ResourceId = r.St.NextId(), CompanyId = r.St.Company.CompanyId, FileName = f.FileName, FileSize = f.Length, FileDataB64 = data, GalleryId = r.L("pGalleryId"), ResourceTypeId = r.L("pResourceTypeId"), UploadedOn = DateTime.Now, UploadedBy = r.Acc.User.FirstName });
			return Ok<SvcReturn>();
		});
		On("UploadPhotoFor", r =>
		{
			var data = FileB64(r);
			var id = r.L("pApptId");
			var type = r.S("pUploadType") ?? "APPT";
			if (data == null) return Fail<SvcReturn>("No file was sent.");
			if (type == "APPT" && !r.St.Appointments.Any(a => a.AppointmentId == id && (a.CustomerId == r.UserId || a.EmployeeId == r.UserId)))
				return Fail<SvcReturn>("The appointment was not found.", "NotFound");
			var c = r.St.Consultations.FirstOrDefault(x => x.ServiceConsultationId == id);
			if (type == "INAPP")
			{
				if (c == null) return Fail<SvcReturn>("The consultation was not found.", "NotFound");
				c.Photos.Add(new BIServiceConsultationPhoto { PhotoId = r.St.NextId(), ServiceConsultationId = id, Photo = data, UploadedOn = DateTime.Now, UploadedBy = r.Acc.User });
			}
			if (!r.St.Photos.TryGetValue(type + id, out var list)) r.St.Photos[type + id] = list = new List<string>();
			list.Add(data);
			return Ok<SvcReturn>();
		});
		On("GetConfirmedAppointmentChats", r =>
		{
			var mine = r.St.Appointments.Where(a => (a.CustomerId == r.UserId || a.EmployeeId == r.UserId) && a.StatusId <= 2).ToList();
			return Ok<BIAppointmentChatReturn>(x =>
			{
				x.AppointmentChats = mine.Select(a =>
				{
					var last = r.St.Chats.LastOrDefault(c => c.AppointmentId == a.AppointmentId);
					var staff = r.St.StaffById(a.EmployeeId)?.Employee;
					var cust = r.St.AccountById(a.CustomerId)?.User;
					return new BIAppointmentChat { Id = a.AppointmentId, IsAppointment = true, ServiceId = a.ServiceId, ServiceName = a.ServiceName, StaffId = a.EmployeeId, StaffFirstName = staff?.FirstName, StaffLastName = staff?.LastName, ClientId = a.CustomerId, ClientFirstName = cust?.FirstName, ClientLastName = cust?.LastName, LastMessage = last?.Message, LastMessageDate = last?.SentOn ?? a.CreatedOn, UnreadCount = UnreadFor(r.St, r.UserId, a.AppointmentId) };
				}).ToList();
				x.ConsultationChats = r.St.Consultations.Where(c => c.Customer?.UserId == r.UserId).Select(c => new BIAppointmentChat { Id = c.ServiceConsultationId, ServiceId = c.Service?.ServiceId ?? 0, ServiceName = c.Service?.ServiceName, StaffId = c.SelectedEmployee?.EmployeeId ?? 0, StaffFirstName = c.SelectedEmployee?.FirstName, StaffLastName = c.SelectedEmployee?.LastName, ClientId = r.UserId, LastMessage = c.Messages.LastOrDefault()?.Message, LastMessageDate = c.Messages.LastOrDefault()?.SentOn ?? c.CreatedOn }).ToList();
			});
		});
		On("UpdateLastReadFor", r =>
		{
			var id = r.L("AppointmentId") != 0 ? r.L("AppointmentId") : r.L("ConsultationId");
			r.St.LastRead[$"{r.UserId}:{id}"] = DateTime.Now;
			return Ok<BIAppointmentChatReturn>();
		});
		On("SubmitInAppConsultation", r =>
		{
			var svc = r.St.ServiceById(r.L("ServiceId"));
			if (svc == null) return Fail<BIServiceConsultationReturn>("The service was not found.", "NotFound");
			var c = r.St.Consultations.FirstOrDefault(x => x.ServiceConsultationId == r.L("ConsultId") && x.Customer?.UserId == r.UserId);
			if (c == null)
			{
				c = new BIServiceConsultation { ServiceConsultationId = r.St.NextId(), CompanyId = r.CompanyId, CreatedOn = DateTime.Now, CreatedBy = r.Acc.User, Customer = r.Acc.User, Photos = new List<BIServiceConsultationPhoto>(), Messages = new List<BIChat>() };
				r.St.Consultations.Add(c);
				r.St.Log(r.UserId, "Consultation", "Consultation requested", svc.ServiceName, c.ServiceConsultationId, HistoryReferenceTypes.InAppConsultationSubmitted);
			}
			c.Service = svc; c.Location = r.St.LocationById(r.L("LocationId")); c.IsMobileService = r.Bo("IsMobile"); c.Address = r.O<BIAddress>("Address");
			c.Status = r.L("StatusId"); c.StatusDate = DateTime.Now;
			c.Employees = ServiceView(r.St, svc).Employees;
			c.SelectedEmployee = r.St.StaffById(r.L("SelectedEmployeeId"))?.Employee;
			c.Photos.AddRange(r.O<List<BIServiceConsultationPhoto>>("Photos") ?? new List<BIServiceConsultationPhoto>());
			c.Messages.AddRange(r.O<List<BIChat>>("Messages") ?? new List<BIChat>());
			return ConsultRet(c);
		});
		Func<Req, object> consult = r =>
		{
			var c = r.St.Consultations.FirstOrDefault(x => x.ServiceConsultationId == r.L("ConsultationId") && (x.Customer?.UserId == r.UserId || x.SelectedEmployee?.EmployeeId == r.UserId));
			return c == null ? Fail<BIServiceConsultationReturn>("The consultation was not found.", "NotFound") : ConsultRet(c);
		};
		On("GetInAppConsultation", consult);
		On("GetInAppConsultPhotos", consult);
		On("GetActivityHistory", r =>
		{
			var size = (int)(r.L("Records") > 0 ? r.L("Records") : 20);
			var list = r.St.History.TryGetValue(r.UserId, out var h) ? h : new List<BIActivityHistory>();
			return Ok<BIActivityHistoryReturn>(x => x.History = list.Skip((int)r.L("Page") * size).Take(size).ToList());
		});
		On("SendFeedback", r =>
		{
			if (string.IsNullOrWhiteSpace(r.S("Text"))) return Fail<SvcReturn>("Please enter your feedback.");
			r.St.Feedback.Add(r.S("Text"));
			Info($"feedback from {r.Acc.User.UserName}: {r.S("Text")}");
			return Ok<SvcReturn>();
		});
		On("SimplicityCheckVehicleStatus", r => Ok<BIVehicleStatusReturn>(x => x.Items = r.St.CompanyById(r.L("CompanyId"))?.Industry == "Automotive" && r.St.RepairOrders.TryGetValue(r.UserId, out var ro)
			? new List<VehicleStatusReturn> { VehicleStatus(r, ro, r.St.Company.Locations[0].LocationId) } : new List<VehicleStatusReturn>()));
		On("GetVehicleStatusByRO", r => Ok<BIVehicleStatusReturn>(x => x.Items = new List<VehicleStatusReturn> { VehicleStatus(r, r.M("RO"), r.L("ExternalLocationId")) }));
	}

	/// <summary>The repair order pRo's status at location pLocationId: in repair, half done.</summary>
	static VehicleStatusReturn VehicleStatus(Req r, decimal pRo, long pLocationId)
	{
		return new VehicleStatusReturn { UserId = r.UserId, CompanyId = r.St.Company.CompanyId, LocationId = pLocationId, Name = "RO " + pRo, CurrentStatusCode = "REPAIR", CurrentStatusTitle = "In repair", CurrentStatusIndex = 2, NextStatusCode = "READY", NextStatusTitle = "Ready for pickup", NextStatusDescription = "We will let you know when your vehicle is ready.", EstDeliveryDateValue = DateTime.Today.AddDays(2), EstDeliveryDate = DateTime.Today.AddDays(2).ToString("MMMM d, yyyy"), ProgressCompletionPercentageInt = 50, DoesStatusHaveSurvey = true, SurveyLink = r.St.BaseUrl + "portal/survey?ro=" + pRo, SurveyButtonTitle = "Take the survey", JobAdmins = new List<JobAdmin> { new JobAdmin { Ro = pRo, LocationId = pLocationId, RepairLocationName = r.St.Company.Locations.FirstOrDefault()?.LocationName, Year = "2021", Make = "Toyota", Model = "Corolla", StatusCodes = new List<string> { "RECEIVED", "ESTIMATE", "REPAIR", "READY" }, StatusTitles = new List<string> { "Vehicle received", "Estimate approved", "In repair", "Ready for pickup" } } } };
	}
}
