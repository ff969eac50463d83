/*
 * Tracks one resource attached to a post upload: its id, its numeric type, its local path, and
 * flags for loading, selection and upload outcome. Every constructor sets all four flags to false.
 * The two-argument form sets ResourceId to 0, while the three-argument form takes it from the
 * caller.
 */
using Java.IO;

namespace SharedCore.Domain
{
    /// <summary>
    /// Information container for a post uploads resource
    /// </summary>
    public class ResourceInfo
    {
        public long ResourceId;
        public long ResourceType;
        public string LocalPath;
        public bool IsLoading;
        public bool IsSelected;
        public bool HasUploadSuccessfully;
        public bool HasUploadFailed;

        /// <summary>
        /// Returns true only when ResourceType equals 1; any other value, including 0 from the
        /// parameterless constructor, gives false.
        /// </summary>
        public bool IsImage() 
        {
            bool isImg = false;
            if (ResourceType == 1)
            {
                isImg = true;
            }
            return isImg;
        }

        public ResourceInfo() 
        {
            this.IsLoading = false;
            this.IsSelected = false;
            this.HasUploadSuccessfully = false;
            this.HasUploadFailed = false;
        }

        public ResourceInfo(long pResourceType, string pLocalPath) 
        {
            this.ResourceId = 0;
            this.ResourceType = pResourceType;
            this.LocalPath = pLocalPath;
            this.IsLoading = false;
            this.IsSelected = false;
            this.HasUploadSuccessfully = false;
            this.HasUploadFailed = false;
        }

        public ResourceInfo(long pResourceId, long pResourceType, string pLocalPath)
        {
            this.ResourceId = pResourceId;
            this.ResourceType = pResourceType;
            this.LocalPath = pLocalPath;
            this.IsLoading = false;
            this.IsSelected = false;
            this.HasUploadSuccessfully = false;
            this.HasUploadFailed = false;
        }
    }
}
