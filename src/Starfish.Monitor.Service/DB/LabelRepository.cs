/*
 * Reads and maintains Label rows through the shared StarfishDbContext. It lists non-default labels
 * as sorted models, finds the single default label, and removes labels linked to no arms or
 * configurations. It also finds or creates system labels by name. Adds and removes are only staged
 * on the context, and nothing here calls SaveChanges.
 */
using System.Collections.Generic;
using System.Linq;

using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Web.Api.Labels;

namespace Starfish.Monitor.Service.DB
{
    public class LabelRepository
    {
        private readonly StarfishDbContext _context;

        public LabelRepository(StarfishDbContext context)
        {
            _context = context;
        }

        public List<LabelModel> GetSelectable()
        {
            var labels = _context.Labels
                .Where(x => x.IsDefault == false)
                .ToList();

            new LabelSorter().Sort(labels);

            return labels
                .ConvertAll(x => new LabelModel(x));
        }

        public Label FindDefault()
        {
            // SingleOrDefault throws if more than one label is flagged as default.
            return _context.Labels.SingleOrDefault(x => x.IsDefault);
        }

        public void RemoveUnused()
        {
            // Default labels are kept even when no arm or configuration uses them.
            var unused = _context.Labels.Where(x => x.Arms.Count == 0 && x.Configurations.Count == 0 &&
                                                    x.IsDefault == false);
            _context.Labels.RemoveRange(unused);
        }
        
        public Label FindOrCreateSystem(string name)
        {
            var label = _context.Labels.SingleOrDefault(x => x.Name == name && x.IsSystem);

            if (label == null)
            {
                label = Label.CreateSystem(name);
                _context.Labels.Add(label);
            }

            return label;
        }
    }
}
