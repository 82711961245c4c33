namespace Dorsavo.Query
{
    using System.Collections.Generic;
    using System.IO;
    using Dorsavo.DataSource;
    using Dorsavo.Serializers;

    /// <summary>
    /// 随查询发送的参数集合。
    /// </summary>
    public sealed class ParameterCollection : EDbParamCollection
    {
        /// <summary>
        /// 添加多个参数。
        /// </summary>
        public void AddRange(IEnumerable<EDbParameter> parameters)
        {
            foreach (EDbParameter parameter in parameters)
            {
                this.Add(parameter);
            }
        }

        /// <summary>
        /// 将参数集合写入流，供服务调用传送。
        /// </summary>
        public static MemoryStream SerializeObject(ParameterCollection parameters)
        {
            // Written as a List<EDbParameter>; each item carries its type name and its base type
            // name, so a reader that does not know Parameter reads it as EDbParameter.
            return StoreBase.ToStream(new List<EDbParameter>(parameters), false);
        }
    }
}
