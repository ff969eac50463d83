/*
 * Defines a service category as stored in the local SQLite database through sqlite-net, with its
 * services attached as a one-to-many relation. It can be built from an API category or with
 * defaults. Identity rests only on ServiceCategoryId, which both Equals and GetHashCode use.
 */
using System.Collections.Generic;
using System.Linq;
using TelleLio.Models.Models;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SharedCore.Domain
{
    public class APPServiceCategory
    {
        [PrimaryKey]
        [Indexed]
        public long ServiceCategoryId { get; set; }
        public long CompanyId { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Sequence { get; set; }

        /// <summary>
        /// CascadeOperation.All makes the extension library read, insert and delete the child
        /// services together with the category.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<APPService> Services { get; set; }


        public APPServiceCategory()
        {
            ServiceCategoryId = 0;
            CompanyId = 0;
            Name = "";
            // New categories get a neutral grey colour and an empty service list instead of nulls.
            Color = "#EEEEEE";
            Services = new List<APPService>();
            
        }

        public APPServiceCategory(BIServiceCategory pRet)
        {
            CompanyId = pRet.CompanyId;
            ServiceCategoryId = pRet.ServiceCategoryId;
            Name = pRet.ServiceCategoryName;
            Color = pRet.ServiceCategoryColor;
            Sequence = pRet.Sequence;
            // Services start empty here and are filled separately from the API category.
            Services = new List<APPService>();
        }

        /// <summary>
        /// Copies the id, company, name and colour into a new object, and the new object holds the
        /// same Services list instance.
        /// </summary>
        public APPServiceCategory DeepClone()
        {
            return new APPServiceCategory
            {
                CompanyId = CompanyId,
                ServiceCategoryId = ServiceCategoryId,
                Name = Name,
                Color = Color,
                Services = Services
            }; 
        }

        /// <summary>
        /// Hashes the id alone, so categories with equal ids land in the same bucket, matching
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ServiceCategoryId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            APPServiceCategory _objAsPart = obj as APPServiceCategory;
            if (_objAsPart == null) return false;
            // The longs are compared by value, so two categories with the same id are equal even
            // if their names or colours differ. A null or a non-category argument returns false.
            return Equals(ServiceCategoryId, _objAsPart.ServiceCategoryId);
        }

        
    }
}
