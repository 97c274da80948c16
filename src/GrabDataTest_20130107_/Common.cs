/*
 * Three stateless helpers for grabbing pages. Get_HttpAll downloads a page and decodes it by
 * encoding name, turning every exception into "wrong". ResolverAndOutput cuts a region from the
 * html, finds every item with a regex and joins the whole matches with "$" and "~" marks.
 * JieQuString takes the text between two markers.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace GrabDataTest
{
    /// <summary>
    /// 公用方法：取网页内容、按正则解析、截取字符串
    /// </summary>
    public static class Common
    {
        #region 1---取网页内容
        /// <summary>
        /// 取网页的全部内容（使用系统默认代理）
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="encoding">网页编码，如 gb2312、utf-8</param>
        /// <returns>网页内容，出错时返回 "wrong"</returns>
        public static string Get_HttpAll(string url, string encoding)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // WebClient goes through WebRequest.DefaultWebProxy; a failed connection, an
                    // HTTP error status such as 404 and an unknown encoding name all throw and end
                    // in the catch.
                    return Encoding.GetEncoding(encoding).GetString(client.DownloadData(url));
                }
            }
            catch (Exception)
            {
                return "wrong";
            }
        }
        #endregion

        #region 2---解析内容
        /// <summary>
        /// 截取开始标签到最后一个结束标签之间的内容，按正则取出每一项
        /// </summary>
        /// <param name="html">网页内容</param>
        /// <param name="startTag">开始标签，空时从头开始</param>
        /// <param name="endTag">结束标签，空时到结尾</param>
        /// <param name="itemRegex">每一项的正则（不区分大小写）</param>
        /// <param name="colNum">每行的项数</param>
        /// <param name="isRemoveHtml">是否去掉 html 标签</param>
        /// <returns>每项后接 $，每 colNum 项后接 ~；无匹配时返回 ""</returns>
        public static string ResolverAndOutput(string html, string startTag, string endTag, string itemRegex, int colNum, bool isRemoveHtml)
        {
            // The search is ordinal, so culture rules don't affect tags; an empty startTag is
            // found at index 0.
            int start = html.IndexOf(startTag, StringComparison.Ordinal);
            int end = endTag == "" ? -1 : html.LastIndexOf(endTag, StringComparison.Ordinal);
            if (start < 0)
            {
                return "";
            }
            // The region keeps the end tag itself; with no endTag, or when the last one lies
            // before start, it runs to the end of html.
            string text = end >= start ? html.Substring(start, end + endTag.Length - start) : html.Substring(start);
            // Without Singleline "." stops at line breaks, so "<i>a\nb</i>" only matches once it
            // becomes "<i>ab</i>".
            text = text.Replace("\r", "").Replace("\n", "");
            //空内容（如 <td></td>）也算一项，保持列对齐
            MatchCollection matches = Regex.Matches(text, itemRegex.Replace(".+?", ".*?"), RegexOptions.IgnoreCase);
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < matches.Count; i++)
            {
                result.Append(matches[i].Value).Append('$');
                // colNum must be positive: 0 throws DivideByZeroException once any item matches. A
                // short last row gets no "~": items a, b, c at colNum 2 give "a$b$~c$".
                if ((i + 1) % colNum == 0)
                {
                    result.Append('~');
                }
            }
            // Tags are removed only after joining, so the "$" and "~" marks stay.
            return isRemoveHtml ? Regex.Replace(result.ToString(), "<[^>]*>", "") : result.ToString();
        }
        #endregion

        #region 3---截取字符串
        /// <summary>
        /// 截取第一个 start 与其后第一个 end 之间的字符串
        /// </summary>
        /// <param name="text">原字符串</param>
        /// <param name="start">开始字符串</param>
        /// <param name="end">结束字符串</param>
        /// <returns>截取的内容，找不到 start 或 end 时返回 ""</returns>
        public static string JieQuString(string text, string start, string end)
        {
            int from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
            {
                return "";
            }
            from += start.Length;
            // The end is searched only after start, and an empty end is found at once, which also
            // gives "".
            int to = text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? "" : text.Substring(from, to - from);
        }
        #endregion
    }
}
