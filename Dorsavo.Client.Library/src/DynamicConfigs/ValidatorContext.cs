/*
 * Extends ConfigDataContext with a ValidatorNames string that travels through stream serialization
 * after the base fields.
 */
using System.IO;
using Dorsavo.Serializers;

namespace Dorsavo.DynamicConfigs
{
    public class ValidatorContext : ConfigDataContext
    {
        public ValidatorContext()
        {
        }

        public ValidatorContext(string typeKey)
            : base(typeKey)
        {
        }

        public ValidatorContext(string typeKey, string conifgName)
            : base(typeKey, conifgName)
        {
        }

        public string ValidatorNames { get; set; }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Written after the base data, so ReadFromStream must call the base first to read
            // fields back in the same order.
            StoreBase.WriteString(stream, ValidatorNames);
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            this.ValidatorNames = StoreBase.ReadString(stream);
        }
    }
}
