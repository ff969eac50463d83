/*
 * Progress callbacks for uploads and downloads, each given the bytes done and the total bytes.
 */
namespace SharedCore.WebServices
{
	public interface WebServiceUploadCallbacks
	{
		void UploadProgress(long bytesUploaded, long totalBytes);
	}

	public interface WebServiceDownloadCallbacks
	{
		void DownloadProgress(long bytesDownloaded, long totalBytes);
	}
}
