/*
 * Looks up localized strings by key, first in the CustomLabels resource set and, when that has no
 * entry, in either the Labels or the Messages resource set. Each resource manager is created on
 * first use and cached in a static field, so all callers share the same three instances. A
 * settable static culture is passed to every lookup; while it is null, ResourceManager uses the
 * current thread's UI culture.
 */
using System.Reflection;
using System.Resources;

namespace BookItCore.AppLocalization
{
    /// <summary>
    /// A ResourceManager subclass that adds no behaviour of its own; it only gives the custom
    /// resource set a distinct type.
    /// </summary>
    public class CustomResourceManager : ResourceManager
    {
        public CustomResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
        }
    }

    public class CustomResource
    {
        static CustomResourceManager customResourceManager = null;
        static System.Globalization.CultureInfo resourceCulture;
        static ResourceManager labelResourceManager = null;
        static ResourceManager messageResourceManager = null;

        public static CustomResourceManager CustomResourceManager
        {
            get
            {
                // Built lazily on first access; later reads return the cached instance.
                if (object.ReferenceEquals(customResourceManager, null))
                {
                    customResourceManager = new CustomResourceManager("BookItCore.AppLocalization.CustomLabels", typeof(CustomResource).GetTypeInfo().Assembly);
                }
                return customResourceManager;
            }
        }

        public static ResourceManager LabelResourceManager
        {
            get
            {
                if (object.ReferenceEquals(labelResourceManager, null))
                {
                    labelResourceManager = new System.Resources.ResourceManager("BookItCore.AppLocalization.Labels", typeof(Labels).GetTypeInfo().Assembly);
                }
                return labelResourceManager;
            }
        }

        public static ResourceManager MessageResourceManager
        {
            get
            {
                if (object.ReferenceEquals(messageResourceManager, null))
                {
                    messageResourceManager = new System.Resources.ResourceManager("BookItCore.AppLocalization.Messages", typeof(Messages).GetTypeInfo().Assembly);
                }
                return messageResourceManager;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Returns the CustomLabels entry if present, otherwise the Labels entry, otherwise null.
        /// For example, a key absent from CustomLabels but present in Labels yields the Labels
        /// text.
        /// </summary>
        public static string TryStringForLabel(string pKey)
        {
            var value = CustomResourceManager.GetString(pKey, resourceCulture);
            if (value == null)
            {
                value = LabelResourceManager.GetString(pKey, resourceCulture);
            }

            return value;
        }

        /// <summary>
        /// Uses the same custom-first order as TryStringForLabel, but falls back to Messages
        /// instead of Labels.
        /// </summary>
        public static string TryStringForMessage(string pKey)
        {
            var value = CustomResourceManager.GetString(pKey, resourceCulture);
            if (value == null)
            {
                value = MessageResourceManager.GetString(pKey, resourceCulture);
            }

            return value;
        }
    }
}
