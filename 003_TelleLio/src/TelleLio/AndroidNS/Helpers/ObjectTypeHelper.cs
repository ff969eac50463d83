/*
 * Reads a public "Instance" property from a Java object by reflection, returning it as T, or null
 * if absent or not a T.
 */
using Java.Lang;
using System;

namespace TelleLio.AndroidNS.Helpers
{
    public static class ObjectTypeHelper
    {
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propertyInfo = obj.GetType().GetProperty("Instance");
            return propertyInfo == null ? null : propertyInfo.GetValue(obj, null) as T;
        }
    }
}
