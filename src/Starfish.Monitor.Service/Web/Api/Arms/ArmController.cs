/*
 * Web API actions for registered arms: listing them with the labels that can be chosen, reading
 * and setting the lock flag stored on the ServerConfiguration row, deleting an arm, and attaching,
 * detaching or creating labels. Every action opens its own context from the factory and disposes
 * it before returning. Label changes are saved first and then announced with BroadcastArmChanged.
 * Update and delete go out on the bus as requests for its subscribers to act on.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.TypeScriptGeneration;
using Starfish.Monitor.Service.Web.Api.Infrastructure;

namespace Starfish.Monitor.Service.Web.Api.Arms
{
    [ExportToTypeScript]
    public class LabelArmRequest
    {
        public string Thumbprint { get; set; }
        public int LabelId { get; set; }
    }

    [ExportToTypeScript]
    public class NewLabelArmRequest
    {
        public string Thumbprint { get; set; }
        public string LabelName { get; set; }
    }

    public class ArmController : AuthorizedApiController
    {
        private readonly IContextFactory _cf;
        private readonly IInfoBus _bus;

        public ArmController(IContextFactory cf, IInfoBus bus)
        {
            _cf = cf;
            _bus = bus;
        }

        [ActionName("DefaultAction")]
        public IEnumerable<ArmModel> GetAll()
        {
            using (var c = _cf.GetContext())
            {
                // The selectable-label list is fetched once, and the same instance is shared by
                // every model; ToList runs the query before ConvertAll, so all models are built
                // while the context is still open.
                var availableLabels = c.LabelRepository.GetSelectable();
                return c.Arms.Include(x => x.Labels).ToList()
                    .ConvertAll(x => new ArmModel(x) { AvailableLabels = availableLabels });
            }
        }
        

        [HttpGet]
        public bool Lock()
        {
            // First throws if no ServerConfiguration row exists, so both Lock overloads expect one
            // to be present.
            using (var c = _cf.GetContext())
                return c.Configurations.OfType<ServerConfiguration>().First().IsLocked;
        }

        [HttpPost]
        public void Lock(bool enabled)
        {
            using (var c = _cf.GetContext())
            {
                var serverConfiguration = c.Configurations.OfType<ServerConfiguration>().First();
                serverConfiguration.IsLocked = enabled;
                c.SaveChanges();
            }
        }

        [HttpPost]
        public void Update(string thumbprint)
        {
            // Nothing is stored here; the request only reaches whatever subscribes to
            // UpdateArmRequest.
            _bus.BroadcastUpdateArmRequest(thumbprint);
        }

        [HttpDelete]
        [ActionName("DefaultAction")]
        public void Delete(string thumbprint)
        {
            using (var c = _cf.GetContext())
            {
                var arm = c.Arms.Find(thumbprint);
                // A missing thumbprint is not an error, and the disconnect request below is
                // broadcast whether or not a row was removed.
                if (arm != null)
                    c.Arms.Remove(arm);
                c.SaveChanges();
            }
            _bus.BroadcastDisconnectArmRequest(thumbprint);
        }

        [HttpPost]
        public void Label(LabelArmRequest request)
        {
            using (var c = _cf.GetContext())
            {
                // Labels are loaded eagerly, so the arm passed to BroadcastArmChanged carries its
                // full label set.
                var arm = c.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == request.Thumbprint);
                // An unknown arm or label ends the call silently, with nothing saved or broadcast.
                if (arm == null)
                    return;

                var label = c.Labels.Find(request.LabelId);
                if (label == null)
                    return;

                arm.Labels.Add(label);
                c.SaveChanges();
                
                _bus.BroadcastArmChanged(arm);
            }
        }

        [HttpPost]
        public void Unlabel(LabelArmRequest request)
        {
            using (var c = _cf.GetContext())
            {
                var arm = c.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == request.Thumbprint);
                if (arm == null)
                    return;

                // List.Find searches only the labels already on this arm, so an id that is
                // attached only elsewhere is ignored.
                var label = arm.Labels.Find(x => x.Id == request.LabelId);
                if (label == null)
                    return;

                arm.Labels.Remove(label);
                // The first save commits the detached link before RemoveUnused runs; the second
                // save persists whatever RemoveUnused changed.
                c.SaveChanges();
                c.LabelRepository.RemoveUnused();
                c.SaveChanges();

                _bus.BroadcastArmChanged(arm);
            }
        }

        [HttpPost]
        [ActionName("new-label")]
        public void NewLabel(NewLabelArmRequest request)
        {
            using (var c = _cf.GetContext())
            {
                var arm = c.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == request.Thumbprint);
                if (arm == null)
                    return;

                var newLabel = new Label {Name = request.LabelName};
                // The label is added to the set and to the arm's collection, so a single
                // SaveChanges inserts the label and its link together.
                c.Labels.Add(newLabel);
                arm.Labels.Add(newLabel);
                c.SaveChanges();
                
                _bus.BroadcastArmChanged(arm);
            }
        }
    }
}
