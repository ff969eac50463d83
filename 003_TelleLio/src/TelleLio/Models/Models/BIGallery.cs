/*
 * Describes a named gallery belonging to a company, with its creation details and the resources in
 * it; the constructor creates an empty resource list.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIGallery : BaseModel
    {
        public BIGallery()
        {
            this.Resources = new List<BIResource>();
        }

        public long GalleryId { get; set; }
        public long CompanyId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public List<BIResource> Resources { get; set; }
    }
}
