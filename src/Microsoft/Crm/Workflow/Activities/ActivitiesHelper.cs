/*
 * Converts between an activity and a slash-separated path of names, and back again. BuildPath
 * walks upward from an activity and leaves out the root. FindActivityByPath walks downward from a
 * given root, so a path built from an activity resolves to that activity under the same root.
 */
using System;
using System.Linq;
using System.Text;
using System.Workflow.ComponentModel;

namespace Microsoft.Crm.Workflow.Activities
{
    internal static class ActivitiesHelper
    {
        public static string BuildPath(Activity activity)
        {
            StringBuilder path = new StringBuilder();

            // The loop stops at the activity with no parent, so the root is never added and the
            // root alone gives "". For example, root > seq > step gives "seq/step".
            while (activity.Parent != null)
            {
                if (path.Length == 0)
                {
                    path.Append(activity.QualifiedName);
                }
                else
                {
                    path.Insert(0, '/');
                    path.Insert(0, activity.QualifiedName);
                }

                activity = activity.Parent;
            }

            return path.ToString();
        }

        public static Activity FindActivityByPath(CompositeActivity root, string path)
        {
            // RemoveEmptyEntries drops leading, trailing and doubled slashes, so an empty path
            // returns root itself.
            string[] activities = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Activity target = root;

            for(int i = 0; i < activities.Length; i++)
            {
                target = (target as CompositeActivity).Activities[activities[i]];
            }

            return target;
        }

    }
}
