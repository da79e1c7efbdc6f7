/*
 * Follows labels across three contexts on one initialized database. The first stores an arm with
 * two ordinary labels and a system label from FindOrCreateSystem, plus an ordinary label with the
 * system label's name linked to no arm. The second finds the system label again, lists selectable
 * labels and runs RemoveUnusedLabels. The third checks which labels remain.
 */
using System.Linq;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Xunit;

namespace Starfish.Monitor.Tests.DB
{
    [Trait("Category", "Database")]
    public class LabelRepositoryTests
    {
        [Fact]
        public void System_labels_are_reused_selectable_labels_are_sorted_and_unused_ones_go()
        {
            using (var db = new TestDatabase().Initialize())
            {
                int systemId;
                using (var c = db.Open())
                {
                    var arm = new Arm { Thumbprint = "AB12", MachineName = "srv1" };
                    arm.Labels.Add(new Label { Name = "web" });
                    arm.Labels.Add(new Label { Name = "Alpha" });
                    // Nothing is saved yet, so this creates a new system label.
                    arm.Labels.Add(c.LabelRepository.FindOrCreateSystem("srv1"));
                    c.Arms.Add(arm);
                    // An ordinary label with the same name as the system one, linked to no arm.
                    c.Labels.Add(new Label { Name = "srv1" });
                    c.SaveChanges();
                    systemId = arm.Labels.Single(x => x.IsSystem).Id;
                }

                using (var c = db.Open())
                {
                    // Found again with the same id instead of created anew, and not confused with
                    // the ordinary label of that name.
                    Assert.Equal(systemId, c.LabelRepository.FindOrCreateSystem("srv1").Id);
                    // One srv1 precedes the rest, which are in ordinal order (Alpha, srv1, web,
                    // capital A first); the default label is not selectable.
                    Assert.Equal(new[] { "srv1", "Alpha", "srv1", "web" }, c.LabelRepository.GetSelectable().Select(x => x.Name));

                    DbMaintenance.RemoveUnusedLabels(c);
                }

                using (var c = db.Open())
                {
                    // Default stays although no arm carries it, and only one srv1 is left.
                    Assert.Equal(new[] { "Alpha", "Default", "srv1", "web" }, c.Labels.Select(x => x.Name).OrderBy(x => x).ToArray());
                    // The remaining srv1 is the system label, so the unlinked ordinary one is the
                    // one removed.
                    Assert.True(c.Labels.Single(x => x.Name == "srv1").IsSystem);
                }
            }
        }
    }
}
