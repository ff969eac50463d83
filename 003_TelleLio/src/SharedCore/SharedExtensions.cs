/*
 * Collects helpers for HTTP and display: a per-request timeout stored in
 * HttpRequestMessage.Options and enforced by TimeoutHandler, writers that build
 * multipart/form-data bodies by hand on a stream, and an English ordinal date formatter.
 * SetTimeout has effect only when the request passes through a pipeline that includes
 * TimeoutHandler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.WebServices;

namespace SharedCore.SharedExtensions
{
    public static class SharedExtensionMethods
    {
        /// <summary>
        /// Key into the request's Options bag, shared by SetTimeout and GetTimeout; storing null
        /// means no per-request limit.
        /// </summary>
        private static readonly HttpRequestOptionsKey<TimeSpan?> TimeoutKey = new HttpRequestOptionsKey<TimeSpan?>("RequestTimeout");

        /// <summary>
        /// Sets a timeout for this request only; TimeoutHandler applies it.
        /// </summary>
        public static void SetTimeout(this HttpRequestMessage pRequest, TimeSpan? pTimeout)
        {
            pRequest.Options.Set(TimeoutKey, pTimeout);
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage pRequest)
        {
            // A request never given a timeout yields null, the same as one given null explicitly.
            return pRequest.Options.TryGetValue(TimeoutKey, out var timeout) ? timeout : null;
        }

        /// <summary>
        /// Writes each pair as a multipart/form-data field part.
        /// </summary>
        public static void WriteMultipartFormData(this Dictionary<string, string> pData, Stream pStream, string pBoundary)
        {
            if (pData == null)
            {
                return;
            }
            foreach (var pair in pData)
            {
                // The closing "--boundary--" line is not written here; the caller adds it after
                // the last part.
                WriteString(pStream, "--" + pBoundary + "\r\nContent-Disposition: form-data; name=\"" + pair.Key + "\"\r\n\r\n" + pair.Value + "\r\n");
            }
        }

        /// <summary>
        /// Writes the bytes as a multipart/form-data file part, reporting progress as it goes.
        /// </summary>
        public static void WriteMultipartFormData(this byte[] pBytes, Stream pStream, string pFileName, WebServiceUploadCallbacks pProgress, string pBoundary, string pMimeType, string pFormKey)
        {
            WriteString(pStream, "--" + pBoundary + "\r\nContent-Disposition: form-data; name=\"" + pFormKey + "\"; filename=\"" + pFileName + "\"\r\nContent-Type: " + pMimeType + "\r\n\r\n");
            const int chunk = 16384;
            // Writes 16384 bytes at a time and reports the bytes written so far. A 40000-byte file
            // reports 16384, 32768 and 40000; an empty file reports nothing.
            for (int offset = 0; offset < pBytes.Length; offset += chunk)
            {
                int count = Math.Min(chunk, pBytes.Length - offset);
                pStream.Write(pBytes, offset, count);
                pProgress?.UploadProgress(offset + count, pBytes.Length);
            }
            WriteString(pStream, "\r\n");
        }

        /// <summary>
        /// "March 3rd", with ", 2024" when pIncludeYear.
        /// </summary>
        public static string ToMonthDaySuffix(this DateTime pDate, bool pIncludeYear)
        {
            int day = pDate.Day;
            // 11, 12 and 13 take "th" even though they end in 1, 2 or 3: for example, 22 gives
            // "nd", 12 gives "th" and 31 gives "st".
            string suffix = (day % 100 >= 11 && day % 100 <= 13) ? "th" : (day % 10 == 1) ? "st" : (day % 10 == 2) ? "nd" : (day % 10 == 3) ? "rd" : "th";
            // The month name follows the current culture, so the result is fully English only
            // under an English culture.
            return pDate.ToString("MMMM ") + day + suffix + (pIncludeYear ? pDate.ToString(", yyyy") : "");
        }

        private static void WriteString(Stream pStream, string pText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(pText);
            pStream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Cancels a request after the timeout set on it with SetTimeout (the client's own Timeout still
    /// applies on top).
    /// </summary>
    public class TimeoutHandler : DelegatingHandler
    {
        public TimeoutHandler(HttpMessageHandler pInnerHandler) : base(pInnerHandler) { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var timeout = request.GetTimeout();
            if (timeout == null)
            {
                return await base.SendAsync(request, cancellationToken);
            }
            // Linked, so either the caller's token or the timer cancels the send.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(timeout.Value);
                try
                {
                    // When the cancellation came from the timer rather than the caller, it is
                    // rethrown as a TimeoutException; a caller's own cancellation passes through
                    // unchanged.
                    return await base.SendAsync(request, cts.Token);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException("The request timed out after " + timeout.Value);
                }
            }
        }
    }
}
