using System;
using System.Collections.Generic;
using Starfish.Monitor.Service.Entities;

namespace Starfish.Monitor.Service.Web.Api.Labels
{
    /// <summary>
    /// Orders labels the way they are shown: the default label, then system labels, then the rest,
    /// each group by name ignoring case.
    /// </summary>
    public class LabelSorter
    {
        /// <summary>
        /// Sorts the list in place and returns it.
        /// </summary>
        public List<Label> Sort(List<Label> labels)
        {
            labels.Sort((a, b) =>
            {
                var byGroup = Group(a).CompareTo(Group(b));
                return byGroup != 0 ? byGroup : StringComparer.OrdinalIgnoreCase.Compare(a.ToString(), b.ToString());
            });
            return labels;
        }

        private static int Group(Label label) => label.IsDefault ? 0 : label.IsSystem ? 1 : 2;
    }
}
