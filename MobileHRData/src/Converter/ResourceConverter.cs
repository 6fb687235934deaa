/*
 * Looks up resources held in a DomainResource's Contained list by their exact runtime type,
 * optionally also matching a reference's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileHR.Data.Model;

namespace MobileHR.Data.Converter
{
    public static class ResourceConverter
    {
        public static T GetContainedResource<T>(this DomainResource resource) where T : Resource
        {
            // GetType() == typeof(T) matches the exact type only, so subclasses of T are skipped.
            // A null Contained list gives null.
            return (T) resource.Contained?.FirstOrDefault(r => r.GetType() == typeof(T));
        }
        
        public static T GetContainedResource<T>(this DomainResource resource, Reference reference) where T : Resource
        {
            // The reference must be non-null; an empty ReferenceString gives null.
            var id = reference.ReferenceString;
            if (String.IsNullOrEmpty(id)) {
                return null;
            }
            // A local reference such as "#med1" becomes "med1" before it is compared with Id.
            if (id[0].Equals('#')) {
                id = id.Remove(0, 1);
            }
            return (T) resource.Contained?.FirstOrDefault(r => r.GetType() == typeof(T) && r.Id == id);
        }
    }
}
