using System.Collections.ObjectModel;
using System;

namespace Dorsavo.Serializers
{
	/// <summary>
	/// 提供序列化的时候的使用的类型集合
	/// </summary>
	
	public sealed class TypeCollection : Collection<Type>
	{
		/// <summary>
		/// 初始化类型的集合
		/// </summary>
		public TypeCollection()
			: base()
		{
		}
	}
}
