/*
 * Web API actions for alarm configurations: listing, reading, building a default of a given type,
 * saving, deleting, and attaching, detaching or creating labels. CanEdit shields configurations
 * flagged IsDefault from deletion and label edits, and default labels can be neither attached nor
 * detached. After each successful change the whole configuration set is reloaded and broadcast as
 * one AlarmConfigurationPack, so subscribers receive the full current state rather than the single
 * change.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Web.Api.Configurations;
using Starfish.Monitor.Service.Web.Api.Infrastructure;
using Starfish.Monitor.Service.Web.Api.Labels;
using Starfish.Monitor.Service.Web.Infrastructure;

namespace Starfish.Monitor.Service.Web.Api.Configurations
{
    public class ConfigurationController : AuthorizedApiController
    {
        private readonly IContextFactory _cf;
        private readonly IInfoBus _bus;
        public ConfigurationController(IContextFactory cf, IInfoBus bus)
        {
            _cf = cf;
            _bus = bus;
        }

        [HttpGet]
        [ActionName("DefaultAction")]
        public IEnumerable<AlarmConfigurationModel> GetAll()
        {
            using (var c = _cf.GetContext())
            {
                var availableLabels = c.LabelRepository.GetSelectable();

                // ToList loads the rows first, so sorting runs in memory: defaults come before the
                // rest because true sorts after false and the order is descending, then names
                // ascend; for example, default "Zeta" with "Beta" and "Alpha" gives Zeta, Alpha,
                // Beta.
                return c.AlarmConfigurations.Include(x => x.Labels).ToList()
                    .OrderByDescending(x => x.IsDefault).ThenBy(x => x.Name)
                    .ToList()
                    .ConvertAll(x => new AlarmConfigurationModel(x) { AvailableLabels = availableLabels });
            }
        }

        [ActionName("DefaultAction")]
        public AlarmConfiguration Get(int id)
        {
            // Find returns null for an unknown id.
            using (var c = _cf.GetContext())
                return c.AlarmConfigurations.Find(id);
        }

        [HttpGet]
        public AlarmConfiguration Default(AlarmType type)
            => new AlarmConfigurationFactory().Create(type);

        [HttpPost]
        [ActionName("DefaultAction")]
        public void Save([ModelBinder(typeof(JsonDerivedBinder<AlarmConfiguration>))]AlarmConfiguration model)
        {
            using (var c = _cf.GetContext())
            {
                // A missing Id means a new row; otherwise AutoMapper copies the posted values onto
                // the tracked entity, so SaveChanges writes them as an update.
                if (!model.Id.HasValue)
                    c.AlarmConfigurations.Add(model);
                else
                {
                    var existing = c.AlarmConfigurations.Find(model.Id);
                    AutoMapper.Mapper.Map(model, existing);
                }
                c.SaveChanges();
                BroadcastAlarmConfigChange(c);
            }
        }

        [HttpDelete]
        [ActionName("DefaultAction")]
        public void Delete(int id)
        {
            using (var c = _cf.GetContext())
            {
                var config = c.AlarmConfigurations.Include(x => x.Labels).SingleOrDefault(x => x.Id == id);
                // CanEdit is false for a missing or default configuration, and the call then
                // returns without saving or broadcasting.
                if (!CanEdit(config))
                    return;

                c.AlarmConfigurations.Remove(config);
                c.SaveChanges();

                BroadcastAlarmConfigChange(c);
            }
        }

        [HttpPost]
        public void Label(LabelRequest request)
        {
            using (var c = _cf.GetContext())
            {
                var config = c.AlarmConfigurations.Include(x => x.Labels).SingleOrDefault(x => x.Id == request.Id);
                if (!CanEdit(config))
                    return;

                var label = c.Labels.Find(request.LabelId);
                // Only existing, non-default labels can be attached.
                if (label == null || label.IsDefault)
                    return;
                                
                config.Labels.Add(label);
                c.SaveChanges();

                BroadcastAlarmConfigChange(c);
            }
        }

        [HttpPost]
        public void Unlabel(LabelRequest request)
        {
            using (var c = _cf.GetContext())
            {
                var config = c.AlarmConfigurations.Include(x => x.Labels).SingleOrDefault(x => x.Id == request.Id);
                if (!CanEdit(config))
                    return;

                // Only labels already on this configuration are looked up, and default ones stay
                // attached.
                var label = config.Labels.Find(x => x.Id == request.LabelId);
                if (label == null || label.IsDefault)
                    return;

                config.Labels.Remove(label);
                // Saving before RemoveUnused commits the detached link; the second save persists
                // what RemoveUnused changed.
                c.SaveChanges();
                c.LabelRepository.RemoveUnused();
                c.SaveChanges();

                BroadcastAlarmConfigChange(c);
            }
        }

        [HttpPost]
        [ActionName("new-label")]
        public void NewLabel(NewLabelRequest request)
        {
            using (var c = _cf.GetContext())
            {
                var config = c.AlarmConfigurations.Include(x => x.Labels).SingleOrDefault(x => x.Id == request.Id);
                if (!CanEdit(config))
                    return;

                var newLabel = new Label { Name = request.LabelName };
                // Adding the label to the set and to the configuration lets a single SaveChanges
                // insert the label together with its link.
                c.Labels.Add(newLabel);
                config.Labels.Add(newLabel);
                c.SaveChanges();

                BroadcastAlarmConfigChange(c);
            }
        }

        static bool CanEdit(AlarmConfiguration c) => c != null && !c.IsDefault;
        
        /// <summary>
        /// Uses the caller's context, so it must run after SaveChanges and before that context is
        /// disposed; this lets the reloaded list include the change just saved.
        /// </summary>
        private void BroadcastAlarmConfigChange(StarfishDbContext context)
        {
            var configs = context.AlarmConfigurations
                .Include(x => x.Labels).ToList();
            var pack = new AlarmConfigurationFactory().CreatePack(configs);
            _bus.BroadcastAlarmConfigurationChanged(pack);
        }
    }
}
