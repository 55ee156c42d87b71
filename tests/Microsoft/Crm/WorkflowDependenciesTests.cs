/*
 * Checks that a collection of workflow entity dependencies, typed as the base
 * EntityDependencyBase, survives an XmlSerializer round trip with each element keeping its derived
 * type and its fields.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Crm.Workflow;
using Xunit;

namespace beltavia.Tests.Microsoft.Crm
{
    public class WorkflowDependenciesTests
    {
        [Fact]
        public void EntityDependencies_XmlRoundTripWithPreImage()
        {
            // The third PrimaryEntityDependency argument comes back as Type. PreImageDependency
            // gets its attribute names as one comma-separated string.
            var deps = new Collection<EntityDependencyBase>
            {
                new PrimaryEntityDependency("primary", "name", 2),
                new PreImageDependency("pre", "name,address1_city")
            };

            var serializer = new XmlSerializer(typeof(Collection<EntityDependencyBase>));
            var writer = new StringWriter();
            serializer.Serialize(writer, deps);
            var copy = (Collection<EntityDependencyBase>)serializer.Deserialize(new StringReader(writer.ToString()));

            // The cast only works if the element came back as PrimaryEntityDependency rather than
            // as the base type.
            Assert.Equal(2, ((PrimaryEntityDependency)copy[0]).Type);
            var pre = Assert.IsType<PreImageDependency>(copy[1]);
            Assert.Equal("pre", pre.ParameterName);
            // The attribute list is kept as the same single string, not split into names.
            Assert.Equal("name,address1_city", pre.EntityAttributes);
        }
    }
}
