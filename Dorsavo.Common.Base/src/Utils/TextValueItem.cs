/*
 * Holds a display text, a string value and a tag for list items, raising change notification on
 * each property set and reading text and value from a stream; the generic subclass keeps a typed
 * value and mirrors it as a string.
 */
using System.IO;
using Dorsavo.Serializers;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 文本-值项（列表、下拉框的项），Tag可附带任意对象
	/// </summary>
	public class TextValueItem : NotifyBase
	{
		private string _text;
		private string _value;
		private object _tag;

		public TextValueItem()
		{
		}

		public TextValueItem(string text)
		{
			// Constructors set fields directly, so they raise no change notification.
			_text = text;
		}

		public TextValueItem(string text, string value)
		{
			_text = text;
			_value = value;
		}

		/// <summary>
		/// 显示文本
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				OnPropertyChanged("Text");
			}
		}

		/// <summary>
		/// 值
		/// </summary>
		public string Value
		{
			get { return _value; }
			set
			{
				_value = value;
				OnPropertyChanged("Value");
			}
		}

		/// <summary>
		/// 附带对象
		/// </summary>
		public object Tag
		{
			get { return _tag; }
			set
			{
				_tag = value;
				OnPropertyChanged("Tag");
			}
		}

		public override void ReadFromStream(Stream stream)
		{
			base.ReadFromStream(stream);
			_text = ReadString(stream);
			// Text is read before value; Tag is not read.
			_value = ReadString(stream);
		}

		public override string ToString()
		{
			return _text;
		}
	}

	/// <summary>
	/// 值为T类型的文本-值项，基类的Value为其字符串形式
	/// </summary>
	public class TextValueItem<T> : TextValueItem
	{
		private T _value;

		public TextValueItem(string text, T value)
			: base(text)
		{
			this.Value = value;
		}

		/// <summary>
		/// 值
		/// </summary>
		public new T Value
		{
			get { return _value; }
			set
			{
				_value = value;
				// Convert.ToString turns a null value into an empty string.
				base.Value = System.Convert.ToString(value);
			}
		}
	}
}
