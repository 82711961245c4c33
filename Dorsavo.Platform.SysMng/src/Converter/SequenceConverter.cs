namespace Dorsavo.Platform.Converter
{
    /// <summary>
    /// 流水号组合项 (ASS_TYPE) 的名称
    /// </summary>
    public class SequenceConverter
    {
        /// <summary>
        /// Types 1 to 7 as the sequence page reads them: 1 the running number, 2 to 5 date parts
        /// that can restart the numbering each period, 6 a fixed mark, 7 random text. Any other
        /// value, such as 0 for a part not chosen yet, gives an empty name.
        /// </summary>
        public static string GetAssortName(int assortType)
        {
            switch (assortType)
            {
                case 1: return "流水号";
                case 2: return "年";
                case 3: return "年月";
                case 4: return "年月日";
                case 5: return "年月日时";
                case 6: return "固定标记";
                case 7: return "随机内容";
                default: return "";
            }
        }
    }
}
