/*
 * Finds, reads and replaces properties by name in two kinds of property containers: the plain
 * Property arrays of the sdkwebservice proxy types and the PropertyCollection of the
 * Microsoft.Crm.Sdk library. Each lookup walks the container in order, compares names without
 * regard to case and stops at the first match. The entity overloads only reject a null entity and
 * then hand its Properties to the container overload of the same name, which does the remaining
 * checks and the matching. A null container or entity raises QCrmArgumentException, while an empty
 * name gives false from ContainsProperty but an exception from GetProperty and SetProperty.
 */
using System;
using System.Reflection;
using beltavia.MsCrm.Core;
using sdkwebservice = beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
    public static class DynamicEntityHelper
    {
        public static bool ContainsProperty(sdkwebservice.Property[] props, String propName)
        {
            if (props == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "props");
            }

            // A null or empty name counts as simply not present rather than as a bad argument, so
            // callers can probe optional names without guarding.
            if (String.IsNullOrEmpty(propName))
                return false;

            for (int pr = 0; pr < props.Length; pr++)
            {
                // The third argument true makes the comparison ignore case, so a request for
                // "AccountId" matches an entry named "accountid".
                if (string.Compare(propName, props[pr].Name, true) == 0)
                    return true;
            }

            return false;
        }

        public static bool ContainsProperty(Microsoft.Crm.Sdk.PropertyCollection props, String propName)
        {
            if (props == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "props");
            }

            if (String.IsNullOrEmpty(propName))
                return false;

            foreach (Microsoft.Crm.Sdk.Property prop in props)
            {
                if (string.Compare(propName, prop.Name, true) == 0)
                    return true;
            }

            return false;
        }

        public static bool ContainsProperty(sdkwebservice.DynamicEntity entity, String propName)
        {
            if (entity == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "entity");
            }

            // The entity's Properties array is passed on as is; if it is null, the array overload
            // throws with "props" as the parameter name.
            return DynamicEntityHelper.ContainsProperty(entity.Properties, propName);
        }

        public static bool ContainsProperty(Microsoft.Crm.Sdk.DynamicEntity entity, String propName)
        {
            if (entity == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "entity");
            }

            return DynamicEntityHelper.ContainsProperty(entity.Properties, propName);
        }

        public static T GetProperty<T>(sdkwebservice.Property[] props, String propName) where T : sdkwebservice.Property
        {
            if (props == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "props");
            }

            if (String.IsNullOrEmpty(propName))
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "propName");
            }

            for (int pr = 0; pr < props.Length; pr++)
            {
                // The cast is to the caller's T, so a matching entry of some other Property
                // subtype makes this throw InvalidCastException instead of returning null.
                if (string.Compare(propName, props[pr].Name, true) == 0)
                    return (T)props[pr];
            }

            // No match yields null, so callers must tell a missing property apart from a found one
            // by checking the result.
            return null;
        }

        public static T GetProperty<T>(Microsoft.Crm.Sdk.PropertyCollection props, String propName) where T : Microsoft.Crm.Sdk.Property
        {
            if (props == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "props");
            }

            if (String.IsNullOrEmpty(propName))
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "propName");
            }

            foreach (Microsoft.Crm.Sdk.Property prop in props)
            {
                if (string.Compare(propName, prop.Name, true) == 0)
                    return (T)prop;
            }

            return null;
        }

        public static T GetProperty<T>(sdkwebservice.DynamicEntity entity, String propName) where T : sdkwebservice.Property
        {
            if (entity == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "entity");
            }

            return DynamicEntityHelper.GetProperty<T>(entity.Properties, propName);
        }

        public static void SetProperty<T>(sdkwebservice.Property[] props, String propName, T newProp) where T : sdkwebservice.Property
        {
            if (props == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "props");
            }

            if (string.IsNullOrEmpty(propName))
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "propName");
            }

            for (int pr = 0; pr < props.Length; pr++)
            {
                if (string.Compare(propName, props[pr].Name, true) == 0)
                {
                    // The matching slot is overwritten in place, so the array keeps its length and
                    // the order of the other entries; nothing is ever appended.
                    props[pr] = newProp;
                    return;
                }
            }

            // Reaching this point means no entry matched, so setting an absent property is treated
            // as an error rather than as an add.
            throw new QCrmArgumentException(String.Format("Property collection does not contains property '{0}'",propName),MethodBase.GetCurrentMethod(),"propName");
        }

        public static void SetProperty<T>(Microsoft.Crm.Sdk.PropertyCollection props, String propName, T newProp) where T : Microsoft.Crm.Sdk.Property
        {
            if (props == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "props");
            }

            if (string.IsNullOrEmpty(propName))
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "propName");
            }

            foreach (Microsoft.Crm.Sdk.Property prop in props)
            {
                if (string.Compare(propName, prop.Name, true) == 0)
                {
                    // The collection is changed while the foreach is still enumerating it, which
                    // is why the method returns at once after the Add instead of letting the loop
                    // go on.
                    props.Remove(propName);
                    props.Add(newProp);
                    return;
                }
            }

            throw new QCrmArgumentException(String.Format("Property collection does not contains property '{0}'", propName), MethodBase.GetCurrentMethod(), "propName");
        }

        public static void SetProperty<T>(sdkwebservice.DynamicEntity entity, String propName, T newProp) where T : sdkwebservice.Property
        {
            if (entity == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "entity");
            }

            // Validation of the name and the not-found error both come from the array overload, so
            // this overload adds only the null-entity check.
            DynamicEntityHelper.SetProperty<T>(entity.Properties, propName, newProp);
        }

        public static void SetProperty<T>(Microsoft.Crm.Sdk.DynamicEntity entity, String propName, T newProp) where T : Microsoft.Crm.Sdk.Property
        {
            if (entity == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "entity");
            }

            DynamicEntityHelper.SetProperty<T>(entity.Properties, propName, newProp);
        }
    }
}
