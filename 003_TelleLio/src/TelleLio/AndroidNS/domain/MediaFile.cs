/*
 * Media entry model, which can also be built from an upload draft's file URL and media type.
 */
using SharedCore.Domain;
using System;
using System.Collections.Generic;

namespace TelleLio.AndroidNS.domain
{
    public class MediaFile
    {
        public long Id { get; set; }
        public DateTime DateAdded { get; set; }
        public string Url { get; set; }
        public string Album { get; set; }  // name of album on phone, which may or may not include "TelleLioApp"
        public int MediaType { get; set; } // use MediaFileType class to retrieve this property
        public MediaFile() { }
        public MediaFile(BIUploadDraft draft)
        {
            Url = draft.FileUrl;
            MediaType = draft.MediaType;
        }
        /// <summary>
        /// Overwrites FileUrl and MediaType on every passed draft with mf's values, then returns
        /// one MediaFile per draft. All results therefore carry mf's Url and MediaType, while Id,
        /// DateAdded and Album keep their defaults. An empty list returns an empty list.
        /// </summary>
        public static List<MediaFile> GetDraftAsMediaFile(List<BIUploadDraft> drafts, MediaFile mf)
        {
            List<MediaFile> ret = new List<MediaFile>();
            foreach (var draft in drafts)
            {
                draft.FileUrl = mf.Url;
                draft.MediaType = mf.MediaType;
                ret.Add(new MediaFile(draft));
            }
            return ret;
        }
    }
}
