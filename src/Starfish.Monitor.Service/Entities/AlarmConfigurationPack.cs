/*
 * Holds a set of alarm configurations and resolves, for each configuration type, which one applies
 * to a given set of labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Entities.Configurations;

namespace Starfish.Monitor.Service.Entities
{
    public class AlarmConfigurationPack
    {
        public List<AlarmConfiguration> List { get; private set; }

        private readonly List<Type> _types = typeof(AlarmConfiguration).FindSubclasses();

        public AlarmConfigurationPack()
        {
            List = new List<AlarmConfiguration>();
        }

        /// <summary>
        /// For each type from FindSubclasses, this prefers a configuration carrying one of the
        /// given labels (matched by Id) and otherwise falls back to the default-labelled one. For
        /// example, with labels [web], a web Drive configuration replaces the default Drive while
        /// Memory stays default. An empty label list throws, and so does SingleOrDefault when two
        /// non-default configurations of one type match.
        /// </summary>
        public AlarmConfigurationPack ForLabels(List<Label> labels)
        {
            if (labels.Count == 0)
                throw new Exception("At least 'default' label must be assigned to an arm.");

            var resultList = new List<AlarmConfiguration>();
            var defaults = List.FindAll(x => x.Labels.Any(l => l.IsDefault));

            var inputs = List.FindAll(x => x.Labels.Any(l => labels.Exists(y => y.Id == l.Id)));

            foreach (var type in _types)
            {
                var defaultConfiguration = defaults.Find(x => x.GetType() == type);
                var labelConfiguration = inputs.SingleOrDefault(x => x.GetType() == type && x != defaultConfiguration);

                resultList.Add(labelConfiguration ?? defaultConfiguration);
            }

            return new AlarmConfigurationPack { List = new List<AlarmConfiguration>(resultList) };

        }
    }

}
