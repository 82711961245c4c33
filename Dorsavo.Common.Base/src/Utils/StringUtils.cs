/*
 * Static string helpers covering hex and stream-to-byte conversion, random strings and codes,
 * null-tolerant comparison, base conversion, pinyin initials, Chinese and RMB wording of numbers,
 * path handling, half/full-width conversion and array concatenation. Most methods stand alone and
 * keep no state between calls. GetPYCode calls GetOnePY for each character, and GetOnePY turns the
 * character into a four-digit GB2312 row/column number that GetAreaCode maps to a letter.
 * GetRandomCode draws indexes into CharArray through NextIndex. GetRelativePathFile and
 * GetAbsolutePathFile finish with GetFileName, and GetAbsolutePathFile falls back to PathCombine.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 字符串处理助手类
	/// </summary>
	public static class StringUtils
	{
		#region 编码

		/// <summary>
		/// 默认字符串编码
		/// </summary>
		public static Encoding DefaultEncoding = Encoding.UTF8;
		#endregion

		#region .消除回车换行
		/// <summary>
		/// Returns null for null and otherwise removes every CR and LF wherever they occur, so
		/// "a\r\nb\n" becomes "ab".
		/// </summary>
		static public string FilterEnter(string str)
		{
			if (str == null)
			{
				return null;
			}
			return str.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}
		#endregion

		#region CRLF

		/// <summary>
		/// \r\n
		/// </summary>
		public static readonly string CRLF_STRING = "\r\n";

		/// <summary>
		/// \r\n
		/// </summary>
		public static readonly byte[] CRLF_BYTE = new byte[2] { 13, 10 };

		#endregion

		#region 字节数组与16禁止转换

		/// <summary>
		/// 把字节数组转换成16进制字符串（如：FFFF）
		/// </summary>
		/// <param name="inBytes"></param>
		/// <returns></returns>
		public static string ByteToHexStr(byte[] inBytes)
		{
			// Converts the whole array; a null array throws here, before the overload runs.
			return ByteToHexStr(inBytes, inBytes.Length);
		}

		/// <summary>
		/// 把字节数组转换成16进制字符串（如：FFFF）
		/// </summary>
		/// <param name="inBytes"></param>
		/// <param name="inLen"></param>
		/// <returns></returns>
		public static string ByteToHexStr(byte[] inBytes, int inLen)
		{
			// inLen must not exceed inBytes.Length or the indexing throws. Each byte becomes two
			// uppercase digits, so {0x0A, 0xFF} gives "0AFF".
			var returnStr = new StringBuilder();
			for (var index = 0; index < inLen; index++)
			{
				var str = string.Format("{0:X2}", inBytes[index]);
				returnStr.Append(str);
			}
			return returnStr.ToString();
		}

		/// <summary>
		/// 把16进制字符串转换成字节数组
		/// </summary>
		/// <param name="inHexStr"></param>
		/// <returns></returns>
		public static byte[] HexStrToByte(string inHexStr)
		{
			// The integer division ignores a trailing odd character, so "ABC" gives the single
			// byte 0xAB. Base-16 Convert.ToByte accepts either case and throws FormatException on
			// any non-hex pair.
			var bytes = new byte[inHexStr.Length / 2];
			var hexIndex = 0;
			for (var index = 0; index < bytes.Length; ++index)
			{
				bytes[index] = Convert.ToByte(inHexStr.Substring(hexIndex, 2), 16);
				hexIndex += 2;
			}
			return bytes;
		}

		/// <summary>
		/// 把Stream装换到byte[]
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static byte[] StreamToBytes(Stream stream)
		{
			// The stream must be seekable, because Position is reset and Length is read. Rewinding
			// means the bytes always come from the start, whatever was read before.
			stream.Position = 0;
			var data = new byte[stream.Length];
			stream.Read(data, 0, data.Length);
			return data;
		}

		#endregion

		/// <summary>
		/// 返回源字符串，如果字符串的长度大于指定的长度，返回string.Substring(0,len)；如果字符串的长度小于指定的长度，那么就重复生成String.Guid到达指定的长度。
		/// </summary>
		/// <param name="source"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string FillRandomString(string source, int len)
		{
			// A source that is already len or longer is returned unchanged, not cut. A shorter one
			// gets whole 32-character Guid strings appended and is then cut, so "ab" with len 5
			// becomes "ab" plus three hex characters. A null source throws.
			var result = source;
			if (result.Length < len)
			{
				while (result.Length < len)
				{
					result += System.Guid.NewGuid().ToString("N");
				}
				result = result.Substring(0, len);
			}
			return result;
		}

		/// <summary>
		/// 随机生成指定长度的字符串
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		public static string GetRandomString(int length)
		{
			// Each Guid in "N" format adds 32 lowercase hex characters, so length 40 takes two
			// Guids (64 characters) cut to 40. Zero or a negative length returns an empty string.
			var value = string.Empty;
			while (value.Length < length)
			{
				value += System.Guid.NewGuid().ToString("N");
			}
			if (value.Length > length)
			{
				value = value.Substring(0, length);
			}
			return value;
		}

		/// <summary>
		/// The digits come first, so an index below 10 gives a digit only, and an index below 36
		/// can also give an uppercase letter.
		/// </summary>
		static char[] CharArray = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 
                                'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };

		/// <summary>
		/// 随机产生一个验证码
		/// </summary>
		/// <param name="length"></param>
		/// <param name="includeLetter"></param>
		/// <returns></returns>
		public static string GetRandomCode(int length, bool includeLetter)
		{
			var sb = new StringBuilder();

			int index;
			// zeroChar holds the character appended last. It starts as '\0', which CharArray does
			// not contain, so the first draw is always kept.
			char zeroChar = '\x0';
			using (var rd = RandomNumberGenerator.Create())
			{
				for (var i = 0; i < length; i++)
				{
					// The draw is limited to the first 10 characters (digits) or to all 36. The
					// while loop redraws until the character differs from the previous one, so no
					// two neighbouring characters are equal. A length of zero or less returns an
					// empty string.
					index = NextIndex(rd, includeLetter ? 36 : 10);
					while (CharArray[index] == zeroChar)
					{
						//如果与上一个字符相同就重新生成                
						index = NextIndex(rd, includeLetter ? 36 : 10);
					}
					sb.Append(zeroChar = CharArray[index]);
				}
			}

			//转换成字符串    
			return sb.ToString();
		}

		/// <summary>
		/// Turns four random bytes into a uint and reduces it modulo maxValue, which gives 0 to
		/// maxValue-1. For example, 37 % 36 = 1 selects '1'.
		/// </summary>
		private static int NextIndex(RandomNumberGenerator rd, int maxValue)
		{
			var buffer = new byte[4];
			rd.GetBytes(buffer);
			return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
		}

		#region 字符串比较

		/// <summary>
		/// string.equal的安全检查
		/// </summary>
		/// <param name="str1"></param>
		/// <param name="str2"></param>
		/// <param name="comparisonType"></param>
		/// <returns></returns>
		public static bool IsNullOrEmptyEqual(string str1, string str2, StringComparison comparisonType)
		{
			// null and "" count as equal to each other and to themselves, so ("", null) is true.
			// Every other pair goes to string.Equals, which is false when only one side is null.
			if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
			{
				return true;
			}
			return string.Equals(str1, str2, comparisonType);
		}

		public static int IsNullOrEmptyCompare(string str1, string str2, StringComparison comparisonType)
		{
			// Uses the same null/empty rule for ordering: ("", null) gives 0. Otherwise
			// string.Compare decides, and it sorts null before any string.
			if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
			{
				return 0;
			}
			return string.Compare(str1, str2, comparisonType);
		}

		#endregion 字符串比较

		#region 进制转换

		/// <summary>
		/// 进制转换
		/// </summary>
		/// <param name="sValue"></param>
		/// <param name="fromBase"></param>
		/// <param name="toBase"></param>
		/// <returns></returns>
		public static string ConvertString(string sValue, int fromBase, int toBase)
		{
			// The value must fit in Int32, and Convert accepts only bases 2, 8, 10 and 16 (others
			// throw ArgumentException). For example, ("ff", 16, 2) gives "11111111".
			return Convert.ToString(Convert.ToInt32(sValue, fromBase), toBase);
		}

		#endregion

		#region 取文字的拼音首字母

        #region 私有

		/// <summary>
		/// GBCode is the number built by GetOnePY: two row digits followed by two column digits.
		/// Codes below 5590 are matched against ascending ranges in order. Codes from 5601 to 8794
		/// are looked up in codeData. Anything else, including 5590 to 5600, returns a single
		/// space.
		/// </summary>
		private static string GetAreaCode(int GBCode)//此方法私有化，仅供GetPYCodeIndex方法提供分区代码
        {
            if (GBCode >= 1601 && GBCode < 1637) return "A";
            if (GBCode >= 1637 && GBCode < 1833) return "B";
            if (GBCode >= 1833 && GBCode < 2078) return "C";
            if (GBCode >= 2078 && GBCode < 2274) return "D";
            if (GBCode >= 2274 && GBCode < 2302) return "E";
            if (GBCode >= 2302 && GBCode < 2433) return "F";
            if (GBCode >= 2433 && GBCode < 2594) return "G";
            if (GBCode >= 2594 && GBCode < 2787) return "H";
            if (GBCode >= 2787 && GBCode < 3106) return "J";
            if (GBCode >= 3106 && GBCode < 3212) return "K";
            if (GBCode >= 3212 && GBCode < 3472) return "L";
            if (GBCode >= 3472 && GBCode < 3635) return "M";
            if (GBCode >= 3635 && GBCode < 3722) return "N";
            if (GBCode >= 3722 && GBCode < 3730) return "O";
            if (GBCode >= 3730 && GBCode < 3858) return "P";
            if (GBCode >= 3858 && GBCode < 4027) return "Q";
            if (GBCode >= 4027 && GBCode < 4086) return "R";
            if (GBCode >= 4086 && GBCode < 4390) return "S";
            if (GBCode >= 4390 && GBCode < 4558) return "T";
            if (GBCode >= 4558 && GBCode < 4684) return "W";
            if (GBCode >= 4684 && GBCode < 4925) return "X";
            if (GBCode >= 4925 && GBCode < 5249) return "Y";
            if (GBCode >= 5249 && GBCode <= 5589) return "Z";
            if (GBCode >= 5601 && GBCode <= 8794)
            {
                string codeData = "cjwgnspgcenegypbtwxzdxykygtpjnmjqmbsgzscyjsyyfpggbzgydywjkgaljswkbjqhyjwpdzlsgmrybywwccgznkydgttngjeyekzydcjnmcylqlypyqbqrpzslwbdgkjfyxjwcltbncxjjjjcxdtqsqzycdxxhgckbphffsspybgmxjbbyglbhlssmzmpjhsojnghdzcdklgjhsgqzhxqgkezzwymcscjnyetxadzpmdssmzjjqjyzcjjfwqjbdzbjgdnzcbwhgxhqkmwfbpbqdtjjzkqhylcgxfptyjyyzpsjlfchmqshgmmxsxjpkdcmbbqbefsjwhwwgckpylqbgldlcctnmaeddksjngkcsgxlhzaybdbtsdkdylhgyyclcxpycjndqjwxqxfyyfjlejbzrwccqhqcsbzkymgplbmcrqcflnyycqmsqtrbcjthztqfrxchxmcjcjlxqgjmshzkbswxemdlckfsydsglycjjssjnqbjctyhbftdcyjdgwyghqfrxwckqkxebpdjpxjqsrmebwgjlbjslyysmdxlclqkxlhtjrjjmbjhxhwywcbhtrxxglhjhfbmgykldyxzpplggpmtcbbajjzyljtyanjgbjflqgdzyqcaxbkclecjsznslyzhlxlzcghbxzhznytdsbcjkdlzayffydlabbgqszkggldndnyskjshdlxxbcghxyggdjmmzngmmccgwzszxsjbznmlzdthcqydbdllscddnlkjyhjsycjlkohqasdhnhcsgaehdaashtcplcpqybsdmpjlpcjaqlcdhjjasprchngjnlhlyyqyhwzpnccgwwmzffjqqqqxxaclbhkdjxdgmycdjxzllsygxgkjrywzwyclzmcsjzldbndcfcxyhlschycjqppqagmnyxpfrkssbjlyxyjjglnscmhcwwmnzjjlhmhchsyppttxrycsxbyhcsmxjsxnbwgpxxtaybgajcxlypdccwqocwkccsbnhcpdyznbcyytyckskybsqkkytqqxfcwchcwkelcqbsqyjqcclmthsywhmktlkjlychwheqjhtjhppqpqscfymmcmgbmhglgsllysdllljpchmjhwljcyhzjxhdxjlhxrswlwzjcbxmhzqxsdzpmgfcsglsdymjshxpjxomyqknycblrthbcftpmgyxlchlhlzylxgsssscclsldclepbhshxyyfhbmgdfycnjqwlqhjjcywjztejjdhfblqxtqkwhdchqxagtlxljxmsljhdzkzjecxjcjnmbbjcsfywkbjzghysdcpqyrsljpclpwxsdwejbjcbcnaytmgmbapclyqbclzxcbnmsggfnzjjbzsfqyndxhpcqkzczwalsbccjxpozgwkybsgxfcfcdkhjbstlqfsgdslqwzkxtmhsbgzhjcrglyjbpmljsxlcjqqhzmjczydjwbmjklddpmjegxyhylxhlqyqhkycwcjychxnatjhyccxzpcqlbzwwwtwbqcmlbycnjcccxbbsnzzljpljxyztzlgcldcklyrzzgqtgjhhgjljaxfgfjzslcfdqzlclgjdjcsnclljpjqdcclcjxyczftsxgcgsbrzxjqqcczhgyjdjqqlzxjyldlbcyamcstylbdjbyregklzdzhldszchznwczcllwjqjjjkdgjcolbbzppglghtgzcygezyccnqcycyhbhgxkamtxyxnbskyzzgjzlqjdfcjxdygjqjjpmgwgjjjpkjsbgbmmcjssclpqpdxcdyykypcjddyygywchjrtgcnyqldkljczzgzccjgdyksgpzmdlcphnjafyzdjcnmwescsglbtzcgmsdllyxqsxsbljsbbsgghfjlwpmzjnlyywdqshzxtyywhmcyhywdbxbtlmswyyfsbjcbdxxlhjhfpsxzqhfzmqcztqcxzxrdkdjhnnyzqqfnqdmmgnydxmjgdhcdycbffallztdltfkmxqzdngeqdbdczjdxbzgsqqddjcmbkxffxmkdmcsychzcmljdjynhprsjmkmpcklgdbqtfzswtfgglyplljzhgjjgypzltcsmcnbtjbhfkdhbyzgkpbbymtdlsxsbnpdkleycjnycdykzddhqgsdzsctarlltkzlgecllkjljjaqnbdggghfjtzqjsecshalqfmmgjnlyjbbtmlycxdcjpldlpcqdhsycbzsckbzmsljflhrbjsnbrgjhxpdgdjybzgdlgcsezgxlblgyxtwmabchecmwyjyzlljjshlgndjlslygkdzpzxjyyzlpcxszfgwyydlyhcljscmbjhblyjlycblydpdqysxktbytdkdxjypcnrjmfdjgklccjbctbjddbblblcdqrppxjcglzcshltoljnmdddlngkaqakgjgyhheznmshrphqqjchgmfprxcjgdychghlyrzqlcngjnzsqdkqjymszswlcfqjqxgbggxmdjwlmcrnfkkfsyyljbmqammyccctbshcptxxzzsmphfshmclmldjfyqxsdyjdjjzzhqpdszglssjbckbxyqzjsgpsxjzqznqtbdkwxjkhhgflbcsmdldgdzdblzkycqnncsybzbfglzzxswmsccmqnjqsbdqsjtxxmbldxcclzshzcxrqjgjylxzfjphymzqqydfqjjlcznzjcdgzygcdxmzysctlkphtxhtlbjxjlxscdqccbbqjfqzfsltjbtkqbsxjjljchczdbzjdczjccprnlqcgpfczlclcxzdmxmphgsgzgszzqjxlwtlmsyaslcjbtckwcwyctcsjjljcqlwzmalbxyfbpnlschtgjwejjxxglljstgshjqlzfkcgnndszfdeqfhbsaqdgylbxmycgszldydjmjjrgbjgkgdhgkblgkbdmbylxwcxyttybkmrjjzxqjbhlmhmjjzmqasldcyxyqdlqcafywyxqhz";
                string gbCodeStr = GBCode.ToString();
                // Each row takes 94 entries, and the position is 1-based, hence index - 1. For
                // 5601, (56-56)*94+1 = 1 selects codeData[0]; for 5702, 1*94+2 = 96 selects
                // codeData[95].
                int index = (Convert.ToInt16(gbCodeStr.Substring(0, 2)) - 56) * 94 + Convert.ToInt16(gbCodeStr.Substring(gbCodeStr.Length - 2, 2));
                return codeData.Substring(index - 1, 1);
            }
            return " ";
        }
        private static string GetOnePY(string oneHZ)//单字转换拼音首字母
 
        {
            // Convert.ToChar(string) needs exactly one character, which GetPYCode always passes.
            // Characters below 256 come back unchanged.
            if (Convert.ToChar(oneHZ) >= 0 && Convert.ToChar(oneHZ) < 256)
            {
                return oneHZ;//不是中文字符，直接返回原字符
            }
            // This call sits outside the try, so a failure to get the encoding reaches the caller
            // instead of becoming an empty result.
            Encoding gb = Encoding.GetEncoding("gb2312");//取得GB2312编码对象
 
            try
            {
                byte[] sb = Encoding.Unicode.GetBytes(oneHZ);//取得UniCode值
                byte[] sbGb = Encoding.Convert(Encoding.Unicode, gb, sb);//UniCode值变换为gb2312的区位码
 
                // Each GB2312 byte minus 160 gives two digits. For example, bytes 176 and 161 give
                // "16" + "01" = 1601. If the conversion yields fewer than two bytes, the indexing
                // throws and the catch returns an empty string.
                int iCodeBed = Convert.ToInt32(string.Format("{0:D2}", Convert.ToInt16(sbGb[0]) - 160) + string.Format("{0:D2}", Convert.ToInt16(sbGb[1]) - 160));//拼成区位码
                return GetAreaCode(iCodeBed);//返回区位码对应的区域字母。
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

		/// <summary>
		/// 取出首字母
		/// </summary>
		/// <param name="hzStr"></param>
		/// <returns></returns>
		public static string GetPYCode(string hzStr)
		{
			// Concatenates one result per character: non-Chinese characters are kept, and unmapped
			// ones add " " or nothing. A null hzStr throws.
			var strRet = string.Empty;
			for (var i = 0; i < hzStr.Length; i++)
				strRet += GetOnePY(hzStr.Substring(i, 1));
			return strRet;
		}
		#endregion

		#region 数字转中文(财务)

		public static string NumberToChinese(string value)
		{
			// 零亿零千零百零拾零万零千零百零拾零元零角零分
			string temp = string.Empty;
			
			// The value is rounded to two decimals, and a negative value is made positive with 负
			// as the prefix. The padded text puts the ones digit at index 8, so "20.5" becomes
			// seven spaces followed by "20.50".
			double   tempValue = Math.Round(double.Parse(value),2);
			if (tempValue < 0)
			{
			    tempValue = -tempValue;
			    temp = "负";
			}

			// The "0.00" format always gives two decimals, so the left padding to 12 characters
			// lines each digit up with its unit in strArr and the point at index 9.
			string strValue = tempValue.ToString("0.00");
			while (strValue.Length < 12)
			{
				strValue = " " + strValue;
			}
			string[] strArr = new string[12];

            strArr[0] = "亿";
            strArr[1] = "千";
            strArr[2] = "百";
            strArr[3] = "十";
            strArr[4] = "万";
            strArr[5] = "千";
            strArr[6] = "百";
            strArr[7] = "十";
            strArr[8] = "一";
            strArr[9] = ".";
            strArr[10] = string.Empty;
            strArr[11] = string.Empty;

			// 中文数字数组
            string[] reptArr = new string[10];

            reptArr[0] = "零";
            reptArr[1] = "一";
            reptArr[2] = "二";
            reptArr[3] = "三";
            reptArr[4] = "四";
            reptArr[5] = "五";
            reptArr[6] = "六";
            reptArr[7] = "七";
            reptArr[8] = "八";
            reptArr[9] = "九";

			// 是否跳过零标志
			int isSkipZero = 0;
			// 上一个零位的替换结果
			string lastZero = string.Empty;

			// Example trace for 20.5: index 7 adds 二十; index 8 adds 零; the '.' then drops that
			// last character; the decimals add 点 and 五. The result is 二十点五.
			for (int i = 0; i < 10; i++)
			{
				// 获取相应位数上的数字
				string sNum = strValue[i].ToString();

				// 排除不正常现象：空格符（小数点后仅一位时会出现）
				if (sNum != " ")
				{
					// 获取相应位置的计量词
					string sLastChar = strArr[i];

					// 判断数字是否为零
					if (sNum == "0")
					{
						// 如果连续出现两个零，则跳过第一个零
						if (isSkipZero < 1)
						{
							// isSkipZero counts the zeros seen since the last non-zero digit. Only
							// the first zero of a run writes 零; later zeros add nothing.
							sNum = "零";
						}
						else
						{
							sNum = string.Empty;
						}

						// 如果为万位，加万字
						if (i == 4)
						{
							// 防止出现零万
							if (temp.Substring(temp.Length - 1, 1) == "零")
							{
								// The 万 unit goes before a pending 零 so it is not lost. For
								// 1005000, 一百零 becomes 一百万零, and then 五千 follows.
								temp = temp.Substring(0, temp.Length - 1) + strArr[i] + "零";
							}
							else
							{
								// Example: for 100000, index 3 gives 一十 and index 4 gives 一十万
								// followed by 零. The later zeros add nothing, and the '.' removes
								// the trailing 零, which leaves 一十万.
								temp += strArr[i];
							}

						}

						// 设置临时变量
						lastZero = sNum;
						sLastChar = string.Empty;
						// 累计零的个数
						isSkipZero++;
					}
					else
					{
						// 为小数点准备
						if (sNum == ".")
						{
							sNum = string.Empty;

							// lastZero only ever holds 零 or an empty string, so the last character
							// is dropped here. That character is either the 一 unit after a
							// non-zero ones digit (3.00 gives 三) or a trailing 零. isSkipZero set
							// to 15 later tells the decimal step to write 点.
							if (lastZero == string.Empty || lastZero == "零")
							{
								temp = temp.Substring(0, temp.Length - 1);
								isSkipZero = 15;
							}
							// 置为零，不显示计量符
							sLastChar = string.Empty;

						}
						else
						{
							// 不为零，则清零
							isSkipZero = 0;
							// 替换出相应的中文数字
							sNum = reptArr[Convert.ToInt32(sNum)];
						}
					}

					// 累加字符串
					temp = temp + sNum + sLastChar;
				}

			}

			// 处理小数后两位
			if (strValue[10] != '0' || strValue[11] != '0')
			{
				// 三十二点一处理
				if (isSkipZero == 15)
				{
					string sLastChar = "点";
					temp += sLastChar;
				}

				// 有角有分
				string sLast = reptArr[int.Parse(strValue[10].ToString())];
				temp = temp + sLast + strArr[10];

				// 判断是否有分
				if (strValue[11] != '0')
				{
					sLast = reptArr[int.Parse(strValue[11].ToString())];
					temp = temp + sLast + strArr[11];
				}
			}
			if (temp.StartsWith("一十"))
			{
				temp.Remove(0, 2);
			}
			return temp;
		}
		#endregion

		#region NumberToBig
		public static string NumberToBig(string value)
		{
			// Leading and trailing whitespace is trimmed. Each remaining character must be a
			// single digit, or int.Parse throws FormatException. "105" gives 壹零伍, with digits kept
			// in their original order.
			string returnStr = value.Trim();
			string reverse = string.Empty;
			string temp = string.Empty;



			for (int i = 0; i < returnStr.Length; i++)
			{
				char c = returnStr[i];
				int j = int.Parse(c.ToString());
				switch (j)
				{
					case 1:
						{
							temp = "壹";
							break;
						}
					case 2:
						{
							temp = "贰";
							break;
						}
					case 3:
						{
							temp = "叁";
							break;
						}
					case 4:
						{
							temp = "肆";
							break;
						}
					case 5:
						{
							temp = "伍";
							break;
						}
					case 6:
						{
							temp = "陆";
							break;
						}
					case 7:
						{
							temp = "柒";
							break;
						}
					case 8:
						{
							temp = "捌";
							break;
						}
					case 9:
						{
							temp = "玖";
							break;
						}
					case 0:
						{
							temp = "零";
							break;
						}

				}
				reverse += temp;
			}

			return reverse;
		}
		#endregion

		/// <summary>
		/// 数字转金额
		/// </summary>
		/// <param name="dValue"></param>
		/// <returns></returns>
		public static string NumberToRMB(double dValue)
		{
			//100亿到1亿之间的处理位数有相同的金额形式
			string digitChars = "零壹贰叁肆伍陆柒捌玖";//大写汉字金额
			// The units run from the largest down to 分. The last unit belongs to the last digit of
			// the cent count.
			string unitChars = "万仟佰拾亿仟佰拾万仟佰拾元角分";
			//拆分位数
			string digitText = string.Empty;
			string centsText = string.Empty;
			string result = string.Empty;
			int len; //位数
			string strDX = string.Empty;
			string strWX = string.Empty;
			int t = 0;
			//将小写金额转换为大写金额
			centsText = ((long)(Math.Round(Math.Abs((decimal)(dValue)), 2) * 100)).ToString();
			// The sign is dropped, and the decimal is rounded to two places before scaling to
			// whole cents. For example, -12.345 becomes 12.34 and then "1234" (len 4).
			len = centsText.Length;
			// unitChars holds 15 units, so the number of cents can have at most 15 digits; anything
			// longer has no unit to use.
			if (len > 15)
			{
				// For example, 1e13 gives 1e15 cents, which has 16 digits, so it throws. The
				// largest accepted amount is 9999999999999.99.
				throw new TelleraException("溢出");
			}
			// The last len units are kept so that digit i lines up with unitChars[i]; e.g. len 4 keeps
			// "拾元角分".
			unitChars = unitChars.Substring(15 - len);
			for (int i = 0; i < len; i++)
			{
				digitText = centsText.Substring(i, 1);
				int digit = Convert.ToInt32(digitText);
				// Counting from the end, positions len-3, len-7, len-11 and len-15 carry 元, 万, 亿
				// and 万. These are the only positions whose zero can still write a unit.
				if (i != len - 3 && i != len - 7 && i != len - 11 && i != len - 15)
				{



					// t counts the consecutive zeros so far. A non-zero digit that follows zeros
					// is prefixed with 零.
					if (digitText == "0")
					{
						strDX = string.Empty;
						strWX = string.Empty;
						t++;
					}
					else if (digitText != "0" && t != 0)
					{
						strDX = "零" + digitChars.Substring(digit, 1);
						strWX = unitChars.Substring(i, 1);
						t = 0;
					}
					else
					{
						strDX = digitChars.Substring(digit, 1);
						strWX = unitChars.Substring(i, 1);
						t = 0;
					}
				}

				else
				{

					if (digitText != "0" && t != 0)
					{
						strDX = "零" + digitChars.Substring(digit, 1);
						strWX = unitChars.Substring(i, 1);
						t = 0;
					}
					else if (digitText != "0" && t == 0)
					{
						strDX = digitChars.Substring(digit, 1);
						strWX = unitChars.Substring(i, 1);
						t = 0;
					}
					else if (digitText == "0" && t >= 3)//修改大写金额出现十万零三百这类问题， 无十万零三，十万零三百，无十万零三千，十万零三千万，无十万零三万，十一万零三百，无十一万零三千，十一万零三千万，无十一万零三万
					{
						//上一位为0万,千,十 
						strDX = string.Empty;
						strWX = string.Empty;
						t++;
					}
					else if (len >= 11)
					{
						//当超过11位数的时候单位只填亿或万即可 
						strDX = string.Empty;
						t++;
					}
					else
					{
						strDX = string.Empty;
						strWX = unitChars.Substring(i, 1);
						t++;
					}

				}
				// 元 and 亿 are always written, even over a zero digit. For 10.00 the cents are
				// "1000": 壹拾, then 元, then 整, giving 壹拾元整.
				if (i == len - 11 || i == len - 3)
				{
					//倒数8或者是9位时要填上单位
					strWX = unitChars.Substring(i, 1);
				}
				result = result + strDX + strWX;
				// Example 1005.30, cents "100530": 壹仟, two skipped zeros, 零伍元, 叁角, and then 整
				// because the final digit is 0.
				if (i == len - 1 && digitText == "0")
				{
					//一个单位的最后一位要写上整
					result = result + '整';
				}
			}
			// An input of exactly 0 replaces whatever the loop built.
			if (dValue == 0)
			{
				//零元整
				result = "零元整";
			}
			return result;
		}
		#region 路径相关函数
		/// <summary>
		/// 合并path，以最终项目始终的分隔符为分隔符，即windows上反斜线，linux上正斜线
		/// </summary>
		/// <param name="path1"></param>
		/// <param name="path2"></param>
		/// <returns></returns>
		public static string PathCombine(string path1, string path2)
		{
			// 将path中的分隔符全换为Path.DirectorySeparatorChar
			path1 = path1.Replace('/', Path.DirectorySeparatorChar);
			// Trimming the separators off the inner ends stops Path.Combine from returning path2
			// alone when path2 starts with a separator. On Windows, ("a/b/", "/c") gives "a\b\c".
			path2 = path2.Replace('/', Path.DirectorySeparatorChar);
			path1 = path1.TrimEnd(Path.DirectorySeparatorChar);
			path2 = path2.TrimStart(Path.DirectorySeparatorChar);
			return Path.Combine(path1, path2);
		}

		/// <summary>
		/// 获取路径中文件名
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetFileName(this string path)
		{
			// Both '/' and '\' act as separators on any platform. The last non-empty segment is
			// returned, so "a/b/" gives "b". A path made only of separators leaves no segments,
			// and the indexing throws.
			if (string.IsNullOrEmpty(path))
			{
				return string.Empty;
			}
			// 将path中的分隔符全换为windows格式
			path = path.Replace('/', '\\');
			string[] paths = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			return paths[paths.Length - 1];
		}

		/// <summary>
		/// 通过绝对目录和绝对文件获取相对文件的相对路径
		/// 简单说就是返回一个用base_path表示AbsolutePathFile的相对路径
		/// 如果跨盘返回绝对路径
		/// </summary>
		/// <param name="basePath">绝对目录</param>
		/// <param name="absolutePathFile">绝对文件</param>
		/// <returns></returns>
		public static string GetRelativePathFile(string basePath, string absolutePathFile)
		{
			// The first characters are compared as drive letters: "C:\x" against "D:\y" returns
			// the file path unchanged. Empty arguments throw here.
			string res = absolutePathFile;

			// 跨盘情况
			if (basePath[0] != absolutePathFile[0])
			{
				return res;
			}
			string[] basePaths = basePath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
			string[] absolutePaths = Path.GetDirectoryName(absolutePathFile).Split(new char[] { Path.DirectorySeparatorChar });

			// 获取最少的路径层数
			int len = Math.Min(basePaths.Length, absolutePaths.Length);
			// 遍历所有路径层数找到第一个不相同的位置（注意从第零层开始）
			int firstDifferentLayer = -1;
			// Splitting on DirectorySeparatorChar yields matching segments only when both paths
			// use that separator.
			for (int i = 0; i < len; i++)
			{
				if (basePaths[i] != absolutePaths[i])
				{
					firstDifferentLayer = i;
					break;
				}
			}

			res = string.Empty;
			// 完全相同，除了长度不同，找到不相同的部分
			if (firstDifferentLayer == -1)
			{
				// 说明basePath与absolutePathFile仅仅存在层级的关系
				// absolutePathFile比basePath层级多
				if (basePaths.Length < absolutePaths.Length)
				{
					// For base "C:\a" and file "C:\a\b\f.txt", basePaths is [C:, a] and
					// absolutePaths is [C:, a, b]. No segment differs, so the result is "b\"
					// followed by "f.txt".
					for (int i = basePaths.Length; i < absolutePaths.Length; i++)
					{
						res += absolutePaths[i] + Path.DirectorySeparatorChar;
					}
				}
				else
				{
					// base_path的层级较多
					for (int i = absolutePaths.Length; i < basePaths.Length; i++)
					{
						res += ".." + Path.DirectorySeparatorChar;
					}
				}

			}
			else
			{
				// 说明仅仅两个路径仅前面有相同的部分，后面不同
				for (int i = firstDifferentLayer; i < basePaths.Length; i++)
				{
					// For base "C:\a\b" and file "C:\a\c\f.txt", the first difference is at layer
					// 2. One "..\" goes up out of b, then "c\" is added, then "f.txt", giving
					// "..\c\f.txt".
					res += ".." + Path.DirectorySeparatorChar;
				}
				for (int i = firstDifferentLayer; i < absolutePaths.Length; i++)
				{
					res += absolutePaths[i] + Path.DirectorySeparatorChar;
				}
			}
			res += GetFileName(absolutePathFile);

			return res;
		}

		/// <summary>
		/// 通过绝对目录和相对文件获取绝对文件的绝对路径
		/// </summary>
		/// <param name="basePath">绝对目录</param>
		/// <param name="relativePathFile">相对文件</param>
		/// <returns></returns>
		public static string GetAbsolutePathFile(string basePath, string relativePathFile)
		{
			// A ':' at index 1 marks a drive-rooted path, which is returned as it is. Leading
			// separators and a leading ".\" are then removed.
			string res = relativePathFile;

			// 本身就是绝对文件
			if (relativePathFile.Length > 1 && relativePathFile[1] == ':')
			{
				return res;
			}
			string[] basePaths = basePath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
			relativePathFile = relativePathFile.TrimStart(Path.DirectorySeparatorChar);
			if (relativePathFile.Length > 2 && relativePathFile[0] == '.' && relativePathFile[1] == Path.DirectorySeparatorChar)
			{
				relativePathFile = relativePathFile.Substring(2);
			}

			string[] relativePaths = Path.GetDirectoryName(relativePathFile).Split(new char[] { Path.DirectorySeparatorChar });

			// Stays -1 when every directory segment is "..". Otherwise it is the index of the
			// first ordinary segment, which equals the number of levels to climb.
			int firstNotDotPathLayer = -1;

			// 遍历找到第一个不是 ..的地方
			for (int i = 0; i < relativePaths.Length; i++)
			{
				if (relativePaths[i] != "..")
				{
					firstNotDotPathLayer = i;
					break;
				}
			}
			if (firstNotDotPathLayer <= 0)
			{
				// With no leading "..", the relative path is appended to basePath. With only "..",
				// it is also appended, and the ".." segments stay in the result.
				res = PathCombine(basePath, relativePathFile);
			}
			else
			{
				// The separators that start basePath (a root or a network share) are kept.
				res = basePath.Substring(0, basePath.Length - basePath.TrimStart(Path.DirectorySeparatorChar).Length);
				// 取basePaths的前n层
				for (int i = 0; i < basePaths.Length - firstNotDotPathLayer; i++)
				{
					// For base "C:\a\b\c" and "..\..\d\f.txt", two of the four base segments are
					// dropped, which gives "C:\a\"; then "d\" and "f.txt" follow, giving
					// "C:\a\d\f.txt".
					res += basePaths[i] + Path.DirectorySeparatorChar;
				}
				for (int i = firstNotDotPathLayer; i < relativePaths.Length; i++)
				{
					res += relativePaths[i] + Path.DirectorySeparatorChar;
				}
				res += GetFileName(relativePathFile);
			}


			return res;
		}
		#endregion

		#region 半角全角转换
		/// <summary>
		/// 转换为全角字符
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string HalfToFullChar(string value)
		{
			char[] sourceChars = value.ToCharArray();

			for (int i = 0; i < sourceChars.Length; i++)
			{
				// A space becomes 12288. Characters 33 to 126 move up by 65248, so 'A' (65)
				// becomes 65313. All other characters are left as they are.
				if (sourceChars[i] == ' ')
				{
					sourceChars[i] = (char)12288;
					continue;
				}
				if (sourceChars[i] > 32 && sourceChars[i] < (char)127)
				{
					sourceChars[i] = (char)((int)sourceChars[i] + 65248);
				}
			}
			return new string(sourceChars);
		}

		/// <summary>
		/// 转换为半角字符
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string FullToHalfChar(string value)
		{
			char[] sourceChars = value.ToCharArray();
			for (int i = 0; i < sourceChars.Length; i++)
			{
				// This is the inverse mapping: 12288 becomes a space, and 65281 to 65374 move down
				// by 65248. Printable ASCII therefore survives a round trip through
				// HalfToFullChar.
				if (sourceChars[i] == 12288)
				{
					sourceChars[i] = (char)32;
					continue;
				}
				if (sourceChars[i] > 65280 && sourceChars[i] < 65375)
				{
					sourceChars[i] = (char)(sourceChars[i] - 65248);
				}
			}
			return new string(sourceChars);
		}
		#endregion


		#region 并集
		/// <summary>
		/// 获取并集
		/// </summary>
		/// <param name="array1"></param>
		/// <param name="array2"></param>
		/// <returns></returns>
		public static string[] UnionArray(string[] array1, string[] array2)
		{
			// The arrays are joined in order and duplicates are kept, so {a, b} and {b} give {a,
			// b, b}. When one side is null or empty, the other array instance itself is returned,
			// so two null inputs return null.
			if (array1 == null || array1.Length == 0)
			{
				return array2;
			}
			if (array2 == null || array2.Length == 0)
			{
				return array1;
			}
			string[] array = new string[array1.Length + array2.Length];
			Array.Copy(array1, 0, array, 0, array1.Length);
			Array.Copy(array2, 0, array, array1.Length, array2.Length);
			return array;
		}
		#endregion


	}
}
