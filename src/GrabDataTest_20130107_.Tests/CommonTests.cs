/*
 * Checks Common's string helpers on small inputs, and that Get_HttpAll returns "wrong" when
 * nothing listens at the address.
 */
using GrabDataTest;
using Xunit;

namespace GrabDataTest_20130107_.Tests
{
    /// <summary>
    /// Common 的规则：截取、分隔符、空单元格、无匹配、取网页出错
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void ResolverAndOutput_CutsAcrossLinesAndJoinsByColNum()
        {
            string html = "<i>x</i><ul>\r\n<i>a\nb</i><b>\n</ul><i>c</i></ul><i>y</i>";
            // With line breaks removed, the region from the first "<ul>" to the last "</ul>" is
            // "<ul><i>ab</i><b></ul><i>c</i></ul>", so "<i>x</i>" and "<i>y</i>" stay outside it.
            Assert.Equal("<i>ab</i>$~<i>c</i>$~", Common.ResolverAndOutput(html, "<ul>", "</ul>", "<i>(?<content>.+?)</i>", 1, false));
            // Empty tags take the whole string, IgnoreCase lets "<I>" match "<i>", and four items
            // at colNum 2 make two rows.
            Assert.Equal("<i>x</i>$<i>ab</i>$~<i>c</i>$<i>y</i>$~", Common.ResolverAndOutput(html, "", "", "<I>(?<content>.+?)</I>", 2, false));
        }

        [Fact]
        public void ResolverAndOutput_CountsEmptyCellAndSplitsAsCallersDo()
        {
            string tr = Common.ResolverAndOutput("<td>1</td><td></td><td>3</td>", "", "", "<td>(?<content>.+?)</td>", 1, false);
            // The empty cell still counts as an item, and the final "$" leaves a trailing empty
            // element after the split.
            Assert.Equal(new[] { "1", "", "3", "" }, tr.Replace("~", "").Replace("<td>", "").Replace("</td>", "").Split('$'));
        }

        [Fact]
        public void ResolverAndOutput_NoMatchOrNoStartTagIsEmpty()
        {
            Assert.Equal("", Common.ResolverAndOutput("<p>a</p>", "", "", "<td>(?<content>.+?)</td>", 1, false));
            Assert.Equal("", Common.ResolverAndOutput("<td>a</td>", "<table>", "</table>", "<td>(?<content>.+?)</td>", 1, false));
        }

        [Fact]
        public void JieQuString_TakesFirstStartToNextEndElseEmpty()
        {
            Assert.Equal("b", Common.JieQuString(Common.JieQuString("<h3><a x>b</a></h3><h3>c</h3>", "<h3>", "</h3>"), ">", "</a>"));
            Assert.Equal("", Common.JieQuString("a<b>c", "<i>", "</b>"));
            Assert.Equal("", Common.JieQuString("a<b>c", "<b>", "</i>"));
        }

        [Fact]
        public void Get_HttpAll_FailureIsWrong()
        {
            // Port 0 lets the system pick a free port; after Stop nothing listens there, so the
            // request fails.
            System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Equal("wrong", Common.Get_HttpAll("http://127.0.0.1:" + port + "/", "utf-8"));
        }
    }
}
