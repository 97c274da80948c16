// 替身（stand-in）：代替 detail.zol.com.cn、searchb.dangdang.com、product.dangdang.com 与 app.finance.ifeng.com 的小 HTTP 服务器。
// 程序经 http_proxy=http://127.0.0.1:PORT 访问它；它按目录文件（catalogue）以各网站的标记生成页面，供窗体的解析读取。
// 用法：mono stubs/Sites/bin/Debug/net48/Sites.exe CATALOGUE PORT PAGESIZE
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Sites
{
    /// <summary>
    /// 代替三个网站的 HTTP 服务器
    /// </summary>
    public class SiteServer
    {
        #region 1---构造
        private readonly DataSet catalogue;
        private readonly int pageSize;
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] jpeg;

        /// <param name="catalogue">目录：表 phone、book、stock</param>
        /// <param name="pageSize">每页条数</param>
        public SiteServer(DataSet catalogue, int pageSize)
        {
            this.catalogue = catalogue;
            this.pageSize = pageSize;
            using (Bitmap blank = new Bitmap(1, 1))
            using (MemoryStream stream = new MemoryStream())
            {
                blank.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
        }

        public static void Main(string[] args)
        {
            DataSet catalogue = new DataSet();
            catalogue.ReadXml(args[0]);
            new SiteServer(catalogue, int.Parse(args[2])).Start(int.Parse(args[1]));
            Console.WriteLine("Sites: http://127.0.0.1:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
        #endregion

        #region 2---启动、停止
        public void Start(int port)
        {
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }
        #endregion

        #region 3---应答
        private void Answer(HttpListenerContext context)
        {
            Uri url = context.Request.Url;
            string address = url.Host + url.PathAndQuery;
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            Match page;
            byte[] body = null;
            string type = "text/html; charset=gb2312";
            // Any path ending in ".jpg", on any host, gets the same blank 1×1 JPEG made in the
            // constructor, unlike a real image host, which serves the picture the address names.
            if (url.AbsolutePath.EndsWith(".jpg"))
            {
                body = jpeg;
                type = "image/jpeg";
            }
            else if ((page = Regex.Match(address, @"^detail\.zol\.com\.cn/cell_phone_index/subcate57_98_list_(\d+)\.html$")).Success)
            {
                body = gb2312.GetBytes(ZolPage(Rows("phone", page)));
            }
            else if ((page = Regex.Match(address, @"^searchb\.dangdang\.com/\?.*page_index=(\d+)$")).Success)
            {
                body = gb2312.GetBytes(DangdangPage(Rows("book", page)));
            }
            else if ((page = Regex.Match(address, @"^product\.dangdang\.com/(\w+)\.html$")).Success)
            {
                DataRow book = catalogue.Tables["book"].Rows.Cast<DataRow>().FirstOrDefault(r => Value(r, "id") == page.Groups[1].Value);
                body = book == null ? null : gb2312.GetBytes(BookPage(book));
            }
            else if ((page = Regex.Match(address, @"^app\.finance\.ifeng\.com/list/stock\.php\?.*p=(\d+)$")).Success)
            {
                body = Encoding.UTF8.GetBytes(IfengPage(Rows("stock", page)));
                type = "text/html; charset=utf-8";
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = type;
            context.Response.Close(body ?? new byte[0], false);
        }

        /// <summary>
        /// 第 N 页的行
        /// </summary>
        private IEnumerable<DataRow> Rows(string table, Match page)
        {
            return catalogue.Tables[table].Rows.Cast<DataRow>().Skip((int.Parse(page.Groups[1].Value) - 1) * pageSize).Take(pageSize);
        }

        private static string Value(DataRow row, string column)
        {
            return Convert.ToString(row[column]);
        }
        #endregion

        #region 4---页面
        private static string ZolPage(IEnumerable<DataRow> phones)
        {
            StringBuilder html = new StringBuilder("<html><body><ul id=\"J_PicMode\">\n");
            foreach (DataRow phone in phones)
            {
                html.Append("<li>\n<div class=\"list-item clearfix\">\n<div class=\"pic-box SP\" data-rel=\"" + Value(phone, "pic") + "\"><img src=\"" + Value(phone, "pic") + "\"/></div>\n")
                    .Append("<div class=\"pro-intro\"><h3><a href=\"/cell_phone/index.shtml\">" + Value(phone, "name") + "</a></h3>\n")
                    .Append("<ul class=\"param clearfix\"><li><span>网络模式：</span>" + Value(phone, "model") + "</li><li><span>网络类型：</span>" + Value(phone, "type") + "</li></ul></div>\n")
                    .Append("<div class=\"price-box\"><span class=\"price\">￥<b class=''>" + Value(phone, "price") + "</b></span>\n")
                    .Append("<a href=\"/price.html\" target=\"_blank\">查询底价</a></div>\n</div>\n</li>\n");
            }
            return html.Append("</ul></body></html>").ToString();
        }

        private static string DangdangPage(IEnumerable<DataRow> books)
        {
            StringBuilder html = new StringBuilder("<html><body><div id=\"search_nature_rg\"><ul>");
            foreach (DataRow book in books)
            {
                html.Append("<li class=\"clearfix\">\n<div class=\"listitem pic\"><a href=\"http://product.dangdang.com/" + Value(book, "id") + ".html\" target=\"_blank\">")
                    .Append("<img src=\"" + Value(book, "pic") + "\" alt=\"\"/></a></div>\n</li>");
            }
            return html.Append("</ul></div></body></html>").ToString();
        }

        private static string BookPage(DataRow book)
        {
            string authors = string.Join(",", Value(book, "author").Split(',').Select(a => "<a href=\"/author.html\" target=\"_blank\">" + a + "</a>"));
            return "<html><body><div class=\"show_info\">\n"
                + "<b id=\"d_price\" class=\"d_price \"><span class=\"yen\">&yen;</span>" + Value(book, "price") + "</b>\n<ul>\n"
                + "<li><span class=\"c1\"><span class=\"ws2\">作 者：</span>" + authors + "</span></li>\n"
                + "<li><span class=\"c1\"><span class=\"ws1\">出 版 社：</span><a href=\"/publish.html\" target=\"_blank\">" + Value(book, "publish") + "</a></span></li>\n"
                + "<li><span class=\"c1\">出版时间：" + Value(book, "publishDate") + "</span></li>\n"
                + "<li><span class=\"c3\"><span class=\"ws2\">版 次：</span>" + Value(book, "publishCount") + "</span>"
                + "<span class=\"c3\"><span class=\"ws2\">页 数：</span>" + Value(book, "pageNum") + "</span>"
                + "<span class=\"c3\"><span class=\"ws2\">字 数：</span>" + Value(book, "length") + "</span></li>\n"
                + "</ul></div></body></html>";
        }

        private static string IfengPage(IEnumerable<DataRow> stocks)
        {
            StringBuilder html = new StringBuilder("<html><body><table class=\"tab01\">\n<tr><th>代码</th><th>名称</th><th>最新价</th><th>涨跌幅</th><th>涨跌额</th><th>成交量</th><th>成交额</th><th>今开盘</th><th>昨收盘</th><th>最低价</th><th>最高价</th></tr>\n");
            foreach (DataRow stock in stocks)
            {
                string link = "<td><a href=\"http://finance.ifeng.com/app/hq/stock/sz" + Value(stock, "code") + "/\" target=\"_blank\">";
                html.Append("<tr>" + link + Value(stock, "code") + "</a></td>" + link + Value(stock, "name") + "</a></td>");
                foreach (string column in new[] { "lastPrice", "asc", "ascValue", "volume", "amount", "open", "yesterday", "low", "high" })
                {
                    bool plain = column == "volume" || column == "amount" || column == "yesterday";
                    html.Append(plain ? "<td>" + Value(stock, column) + "</td>" : "<td><span class=\"Ared\">" + Value(stock, column) + "</span></td>");
                }
                html.Append("</tr>\n");
            }
            return html.Append("<tr><td colspan=\"11\">下一页</td></tr>\n</table></body></html>").ToString();
        }
        #endregion
    }
}
