using System;

namespace SharedCore
{
    /// <summary>
    /// App type.
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// Booking makes SendRequest add "Booking" to the shared client's user agent.
        /// </summary>
        Booking,
        Generic,
        Branded,
        Single,
        Catalog,
        MultiTenant
    }

    /// <summary>
    /// App environment.
    /// </summary>
    public enum AppEnvironment
    {
        Development,
        QA,
        Production,
        /// <summary>
        /// Under TiP, the portal and chat hub getters return production addresses. CalendarEndpoint
        /// has no TiP branch and throws.
        /// </summary>
        TiP,
        /// <summary>
        /// No endpoint getter has a UAT branch, so reading any of them under UAT throws
        /// NotImplementedException.
        /// </summary>
        UAT
    }

    /// <summary>
    /// Shared config.
    /// </summary>
    public static class SharedConfig
    {

        // BEGIN ENV SPECIFIC
        /// <summary>
        /// The application type.
        /// </summary>
        public static AppType AppType = AppType.Generic;
        /// <summary>
        /// The application environment.
        /// </summary>
        public static AppEnvironment AppEnvironment = AppEnvironment.Production;
        /// <summary>
        /// The dev service endpoint.
        /// </summary>
        public static string DevServiceEndpoint = "https://devmobile.bookings.example/BookItSvc.svc/";
        /// <summary>
        /// The QA service endpoint.
        /// </summary>
        public static string QAServiceEndpoint = "https://qamobile.bookings.example/BookItSvc.svc/";
        /// <summary>
        /// The prod service endpoint.
        /// </summary>
        public const string ProdServiceEndpoint = "https://mobile.bookings.example/BookItSvc.svc/";
        /// <summary>
        /// Prod and TiP values are const, so other assemblies compile their values in. The Dev and
        /// QA fields can be reassigned at run time.
        /// </summary>
        public const string TIPServiceEndpoint = "https://mobtip.bookings.example/BookItSvc.svc/";

        /// <summary>
        /// The service endpoint.
        /// </summary>
        public static string ServiceEndpoint
        {
            // Every endpoint ends in "/", so relative method names resolve under BookItSvc.svc
            // instead of replacing it. WebServiceBase copies this value once into the shared
            // client's BaseAddress. After the first request, changing AppEnvironment therefore
            // moves only MakeUploadRequest.
            get
            {
                if (AppEnvironment == AppEnvironment.Development)
                    return DevServiceEndpoint;
                if (AppEnvironment == AppEnvironment.QA)
                    return QAServiceEndpoint;
                if (AppEnvironment == AppEnvironment.Production)
                    return ProdServiceEndpoint;
                if (AppEnvironment == AppEnvironment.TiP)
                    return TIPServiceEndpoint;
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The dev portal endpoint.
        /// </summary>
        public static string DevPortalEndpoint = "https://devonline.bookings.example/";
        /// <summary>
        /// The QA portal endpoint.
        /// </summary>
        public static string QAPortalEndpoint = "https://qaonline.bookings.example/";
        /// <summary>
        /// The prod portal endpoint.
        /// </summary>
        public const string ProdPortalEndpoint = "https://online.bookings.example/";

        /// <summary>
        /// The portal endpoint.
        /// </summary>
        public static string PortalEndpoint
        {
            // TiP resolves to the production portal.
            get
            {
                if (AppEnvironment == AppEnvironment.Development)
                    return DevPortalEndpoint;
                if (AppEnvironment == AppEnvironment.QA)
                    return QAPortalEndpoint;
                if (AppEnvironment == AppEnvironment.Production)
                    return ProdPortalEndpoint;
                if (AppEnvironment == AppEnvironment.TiP)
                    return ProdPortalEndpoint;
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The dev calendar endpoint.
        /// </summary>
        public static string DevCalendarEndpoint = "https://devcalendar.bookings.example/Calendar/Webview/";
        /// <summary>
        /// The QA calendar endpoint.
        /// </summary>
        public static string QACalendarEndpoint = "https://qacalendar.bookings.example/Calendar/Webview/";
        /// <summary>
        /// The prod calendar endpoint.
        /// </summary>
        public const string ProdCalendarEndpoint = "https://calendar.bookings.example/Calendar/Webview/";

        /// <summary>
        /// The calendar endpoint.
        /// </summary>
        public static string CalendarEndpoint
        {
            // Only three environments are mapped here; TiP and UAT both throw.
            get
            {
                if (AppEnvironment == AppEnvironment.Development)
                    return DevCalendarEndpoint;
                if (AppEnvironment == AppEnvironment.QA)
                    return QACalendarEndpoint;
                if (AppEnvironment == AppEnvironment.Production)
                    return ProdCalendarEndpoint;
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The dev booking endpoint.
        /// </summary>
        public static string DevBookingEndpoint = "https://devbooking.bookings.example/";
        /// <summary>
        /// The QA booking endpoint.
        /// </summary>
        public static string QABookingEndpoint = "https://qabooking.bookings.example/";
        /// <summary>
        /// The prod booking endpoint.
        /// </summary>
        public const string ProdBookingEndpoint = "https://booking.bookings.example/";

        /// <summary>
        /// Returned only under TiP, from a host separate from the production booking host.
        /// </summary>
        public const string TiPBookingEndpoint = "https://widget.bookings.example/";

        /// <summary>
        /// The booking endpoint.
        /// </summary>
        public static string BookingEndpoint
        {
            get
            {
                if (AppEnvironment == AppEnvironment.Development)
                    return DevBookingEndpoint;
                if (AppEnvironment == AppEnvironment.QA)
                    return QABookingEndpoint;
                if (AppEnvironment == AppEnvironment.Production)
                    return ProdBookingEndpoint;
                if (AppEnvironment == AppEnvironment.TiP)
                    return TiPBookingEndpoint;
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The dev chat hub endpoint.
        /// </summary>
        public static string DevChatHubEndpoint = "https://devchat.bookings.example/";
        /// <summary>
        /// The QA chat hub endpoint.
        /// </summary>
        public const string QAChatHubEndpoint = "https://devchat.bookings.example/";
        /// <summary>
        /// The prod chat hub endpoint.
        /// </summary>
        public const string ProdChatHubEndpoint = "https://chat.bookings.example/";

        /// <summary>
        /// The chat hub endpoint.
        /// </summary>
        public static string ChatHubEndpoint
        {
            // QA resolves to the same host string as Development, and TiP to production.
            get
            {
                if (AppEnvironment == AppEnvironment.Development)
                    return DevChatHubEndpoint;
                if (AppEnvironment == AppEnvironment.QA)
                    return QAChatHubEndpoint;
                if (AppEnvironment == AppEnvironment.Production)
                    return ProdChatHubEndpoint;
                if (AppEnvironment == AppEnvironment.TiP)
                    return ProdChatHubEndpoint;
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The chat hub name.
        /// </summary>
        public const string ChatHubName = "LannenixHub";
        /// <summary>
        /// The appointment hub name.
        /// </summary>
        public const string AppointmentHubName = "LannenixAppointmentHub";

        // About Page
        /// <summary>
        /// The support link.
        /// </summary>
        public static string LannenixSupportLink = "http://support.bookings.example";

        /// <summary>
        /// The portal clover endpoint.
        /// </summary>
        public static string PortalCloverEndpoint
        {
            // Relies on the trailing "/" of PortalEndpoint, and throws in any environment where
            // PortalEndpoint throws.
            get { return PortalEndpoint + "Clover/"; }
        }

        /// <summary>
        /// The portal payment profile endpoint.
        /// </summary>
        public static string PortalPaymentProfileEndpoint
        {
            get { return PortalEndpoint + "PaymentProfile/"; }
        }
    }
}
