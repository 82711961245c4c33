/*
 * A sample ClientConfig is round-tripped through the project's XmlSerializer in both property
 * modes. The tests check that every property returns and that the XmlIgnore property never reaches
 * the XML. A schema is also built from the type with ObjectTypeToXsd, compiled, and inspected for
 * its root element and member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Dorsavo.Serializers;
using Xunit;
using XmlSerializer = Dorsavo.Serializers.XmlSerializer;

namespace Dorsavo.Tests.Core
{
    public class XmlSerializerTests
    {
        /// <summary>
        /// The nested types are public, so the serializer and schema builder can reach them.
        /// </summary>
        public class ServerItem
        {
            public string Host { get; set; }
            public int Port { get; set; }
        }

        public class ClientConfig
        {
            public string Title { get; set; }
            public int Timeout { get; set; }
            public bool AutoLogin { get; set; }
            public List<ServerItem> Servers { get; set; }
            public ServerItem[] Backups { get; set; }
            public string[] Tags { get; set; }
            public List<int> Ports { get; set; }
            public Guid? Id { get; set; }
            /// <summary>
            /// Password must appear neither in the XML nor in the object read back.
            /// </summary>
            [XmlIgnore]
            public string Password { get; set; }
        }

        /// <summary>
        /// The sample covers object lists and arrays, a string array, a List&lt;int&gt; containing
        /// 0 and a nullable Guid. The repeated "backup" host and the zero check that duplicates and
        /// default values are kept.
        /// </summary>
        static ClientConfig Sample()
        {
            return new ClientConfig
            {
                Title = "客户端",
                Timeout = 30,
                AutoLogin = true,
                Password = "secret",
                Servers = new List<ServerItem>
                {
                    new ServerItem { Host = "127.0.0.1", Port = 8001 },
                    new ServerItem { Host = "localhost", Port = 8002 }
                },
                Backups = new[] { new ServerItem { Host = "backup", Port = 8003 }, new ServerItem { Host = "backup", Port = 8004 } },
                Tags = new[] { "vip", "night" },
                Ports = new List<int> { 8001, 0 },
                Id = new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff")
            };
        }

        [Theory]
        [InlineData(PropertySerializeMode.ToXmlNode)]
        [InlineData(PropertySerializeMode.ToXmlAttribute)]
        public void RoundTripKeepsEveryPropertyAndSkipsIgnored(PropertySerializeMode mode)
        {
            // The same assertions run with properties written as child nodes and as attributes.
            var serializer = new XmlSerializer { SerializeMode = mode };

            string xml = serializer.Serialize(Sample());
            ClientConfig back = serializer.Deserialize<ClientConfig>(xml);

            // "secret" is Password's value, so its absence shows the ignored property was not
            // written.
            Assert.DoesNotContain("secret", xml);
            Assert.Equal("客户端", back.Title);
            Assert.Equal(30, back.Timeout);
            Assert.True(back.AutoLogin);
            Assert.Null(back.Password);
            Assert.Equal(new[] { "127.0.0.1:8001", "localhost:8002" }, back.Servers.Select(s => s.Host + ":" + s.Port));
            Assert.Equal(new[] { "backup:8003", "backup:8004" }, back.Backups.Select(s => s.Host + ":" + s.Port));
            Assert.Equal(new[] { "vip", "night" }, back.Tags);
            Assert.Equal(new[] { 8001, 0 }, back.Ports);
            Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"), back.Id);
        }

        [Fact]
        public void XsdDescribesTheTypeAndCompiles()
        {
            XmlSchema schema = new ObjectTypeToXsd().ToXsd(typeof(ClientConfig));
            var set = new XmlSchemaSet();
            set.Add(schema);
            // Compile throws an XmlSchemaException if the generated schema is invalid.
            set.Compile();

            // Single requires exactly one top-level element, named after the type.
            var root = schema.Items.OfType<XmlSchemaElement>().Single();
            var type = schema.Items.OfType<XmlSchemaComplexType>().Single(t => t.Name == root.SchemaTypeName.Name);
            // The cast expects the members in an xs:all group and throws if the type uses another
            // particle.
            var names = ((XmlSchemaAll)type.Particle).Items.OfType<XmlSchemaElement>().Select(e => e.Name).ToList();
            Assert.Equal("ClientConfig", root.Name);
            Assert.Contains("Title", names);
            Assert.Contains("Servers", names);
            Assert.Contains("Tags", names);
        }
    }
}
