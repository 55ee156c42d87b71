/*
 * Formats a Guid in braces form, such as {00000000-0000-0000-0000-000000000000}.
 */
using System;

namespace beltavia.MsCrm.Core
{
    public static class GuidHelper
    {
        public static string ToString(Guid guid)
        {
            return guid.ToString("B");
        }
    }
}
