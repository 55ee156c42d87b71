/*
 * Gets CRM and metadata service instances for workflow code from the IContextService in a service
 * provider. Each call looks the context up again and caches nothing.
 */
namespace Microsoft.Crm.Workflow
{
    using System;
    using Microsoft.Crm.Sdk;

    public static class SdkHelper
    {
        public static ICrmService CreateCrmService(IServiceProvider serviceProvider, bool asAdminUser)
        {
            // If the provider returns null, the cast yields null and reading Context throws a
            // NullReferenceException. If it returns an object of another type, the cast throws an
            // InvalidCastException.
            IContextService cs = (IContextService)serviceProvider.GetService(typeof(IContextService));
            IWorkflowContext wc = cs.Context;
            return wc.CreateCrmService(asAdminUser);
        }

        public static ICrmService CreateCrmService(IServiceProvider serviceProvider)
        {
            IContextService cs = (IContextService)serviceProvider.GetService(typeof(IContextService));
            IWorkflowContext wc = cs.Context;
            return wc.CreateCrmService();
        }

        public static IMetadataService CreateMetadataService(IServiceProvider serviceProvider)
        {
            IContextService cs = (IContextService)serviceProvider.GetService(typeof(IContextService));
            IWorkflowContext wc = cs.Context;
            return wc.CreateMetadataService();
        }
    }
}
