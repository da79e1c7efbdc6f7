/*
 * Tests three web API rules in memory, with no database: the JSON binder that picks an alarm
 * configuration subtype from "$type", the label sort order, and the edit and delete rights that
 * AlarmConfigurationModel derives from labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Web.Api.Configurations;
using Starfish.Monitor.Service.Web.Api.Labels;
using Starfish.Monitor.Service.Web.Infrastructure;
using Xunit;

namespace Starfish.Monitor.Tests.Web
{
    public class WebApiRuleTests
    {
        [Fact]
        public void Derived_binder_makes_the_type_its_json_names()
        {
            // The full type name goes in "$type". The other properties are camelCase but still
            // bind to Id, Enabled and Urls.
            var json = "{\"$type\":\"Starfish.Monitor.Service.Entities.Configurations.Url.UrlConfiguration\",\"id\":4,"
                + "\"enabled\":true,\"urls\":[{\"address\":\"http://localhost/\",\"interval\":\"00:01:00\"}]}";

            var config = (UrlConfiguration)new JsonDerivedBinder<AlarmConfiguration>().Parse(json);

            Assert.Equal((4, true), (config.Id.Value, config.Enabled));
            Assert.Equal("http://localhost/", config.Urls.Single().Address);
        }

        /// <summary>
        /// The cases are a type name that does not exist, a type outside the AlarmConfiguration
        /// hierarchy, and JSON with no "$type" at all. ThrowsAny accepts any exception type.
        /// </summary>
        [Theory]
        [InlineData("{\"$type\":\"Starfish.Monitor.Service.Entities.Configurations.Nope\"}")]
        [InlineData("{\"$type\":\"System.IO.FileInfo\"}")]
        [InlineData("{\"id\":1}")]
        public void Derived_binder_refuses_a_type_outside_the_assembly_or_none(string json)
        {
            Assert.ThrowsAny<Exception>(() => new JsonDerivedBinder<AlarmConfiguration>().Parse(json));
        }

        [Fact]
        public void Labels_sort_default_then_system_then_the_rest_by_name_ignoring_case()
        {
            var labels = new List<Label>
            {
                new Label { Name = "web" }, Label.CreateSystem("Windows"), new Label { Name = "Db" },
                Label.CreateDefault(), Label.CreateSystem("linux"), new Label()
            };

            // Sort reorders the given list in place and returns that same instance.
            var sorted = new LabelSorter().Sort(labels);

            Assert.Same(labels, sorted);
            // Default comes first, then the system labels by name ignoring case (linux before
            // Windows), then the rest, where the unnamed label's empty text sorts before "Db".
            Assert.Equal(new[] { "Default", "linux", "Windows", "", "Db", "web" }, sorted.Select(x => x.ToString()));
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void Only_a_configuration_without_the_default_label_can_be_edited_or_deleted(bool isDefault, bool canEdit)
        {
            var config = new UrlConfiguration { Labels = { new Label { Name = "web" } } };
            // The Default label is added second, yet the model is expected to list it first.
            if (isDefault)
                config.Labels.Add(Label.CreateDefault());

            var model = new AlarmConfigurationModel(config);

            Assert.Equal((canEdit, canEdit), (model.CanEditLabels, model.CanDelete));
            Assert.Equal(isDefault ? "Default" : "web", model.Labels.First().Name);
        }
    }
}
