/*
 * Scrapes paged book search results into an XML file and a folder of cover images, while the form
 * shows a running clock and a progress label. The button starts a one-second timer and a
 * BackgroundWorker. DoWork walks result pages from 1 upward, downloads each listed book's cover
 * and detail page, and fills one row per book in a DataTable that grows across pages. After each
 * page the whole table so far is rewritten to a fixed XML path, so pages finished before an
 * exception stay on disk. SetLableText carries progress text to the UI thread, and
 * RunWorkerCompleted stops the timer.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
namespace GrabDataTest
{
    /// <summary>
    /// 当当图书网-微软系列书籍的抓数据
    /// 注：页面取得不是完整的，取得是第一页到符合条件的，其它数据都不能取得
    /// </summary>
    public partial class MicrosoftBook : Form
    {
        #region 1---构造
        public MicrosoftBook()
        {
            InitializeComponent();
        }
        #endregion
        #region 2---事件
        #region 2.1---计时器事件
        /// <summary>
        /// Seconds counted by timer1 ticks. It is never reset, so a second run on the same form
        /// continues from the earlier total.
        /// </summary>
        private int duration = 0;
        private void timer1_Tick(object sender, EventArgs e)
        {
            duration++;
            lbTime.Text = "用时：" + GetTimeBySecount(duration);
        }
        /// <summary>
        /// 根据秒数返回时分秒
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string GetTimeBySecount(int s)
        {
            // The count is shifted by one before formatting. So tick 1 shows 00:00:02 and tick 59
            // shows 00:01:00.
            s = s + 1;
            // TimeSpan splits the seconds into hours, minutes and seconds. Days are not printed,
            // so Hours wraps at 24: 90000 seconds after the shift prints 01:00:00.
            TimeSpan ts = new TimeSpan(0, 0, s);
            // Parts under 10 are left-padded to two digits, so 5 becomes 05; larger values print
            // unchanged.
            string hh = ts.Hours < 10 ? ts.Hours.ToString().Trim().PadLeft(2, '0') : ts.Hours.ToString();
            string mm = ts.Minutes < 10 ? ts.Minutes.ToString().Trim().PadLeft(2, '0') : ts.Minutes.ToString();
            string ss = ts.Seconds < 10 ? ts.Seconds.ToString().Trim().PadLeft(2, '0') : ts.Seconds.ToString();
            return string.Format("{0}:{1}:{2}", hh, mm, ss);
        }
        #endregion

        #region 2.2---设置标签内容的委托执行方法
        /// <summary>
        /// Matches SetLableText's signature so that method can be handed to Control.Invoke.
        /// </summary>
        private delegate void SetText(string displayString, Label lbl, Form ui);
        /// <summary>
        /// 设置标签内容
        /// </summary>
        /// <param name="str">内容</param>
        /// <param name="lb">标签</param>
        /// <param name="fui">来源窗体</param>
        public static void SetLableText(string str, Label lb, Form fui)
        {
            // Called from the worker thread, the label reports InvokeRequired, so the call is
            // re-sent through the form's Invoke. Invoke runs SetLableText again on the UI thread,
            // where the else branch sets the text. Invoke waits, so the worker pauses until the
            // label is updated.
            if (lb.InvokeRequired)
            {
                SetText mmd = new SetText(SetLableText);
                fui.Invoke(mmd, new object[] { str, lb, fui });
            }
            else
            {
                lb.Text = str;
            }
        }
        #endregion
        #endregion
        #region 3---按钮事件
        private void btnGetData_Click(object sender, EventArgs e)
        {
            //正在抓取时不再开始
            if (backgroundWorker1.IsBusy)
            {
                // RunWorkerAsync throws InvalidOperationException on a busy worker, so clicks
                // during a run are ignored.
                return;
            }
            timer1.Enabled = true;
            timer1.Start();//开始计数
            //开始抓取数据
            backgroundWorker1.RunWorkerAsync();
        }



        //================主体部分======================
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                DataSet ds = new DataSet();
                //==第一步；增加表
                DataTable dt = new DataTable("tbl");
                // Columns added by name alone are string columns; every value stored is text cut
                // out of HTML.
                dt.Columns.Add("price");
                dt.Columns.Add("author");
                dt.Columns.Add("publish");
                dt.Columns.Add("publishDate");
                dt.Columns.Add("publishCount");
                dt.Columns.Add("pageNum");
                dt.Columns.Add("length");
                dt.Columns.Add("fileName");
                DataRow dr;
                // Pages are requested from 1 and counted up after each processed page; moveNext
                // alone ends the loop.
                int page = 1;
                bool moveNext = true;
                //==第3步：下载全部内容===直到获取：下一页无链接
                while (moveNext)
                {
                    string url = "http://searchb.dangdang.com/?key=%CE%A2%C8%ED%BC%BC%CA%F5%B4%D4%CA%E9&page_index=" + page.ToString();
                    string all = Common.Get_HttpAll(url, "gb2312");
                    
                    //判断是否已取完数据
                    bool err = all.Contains("wrong");
                    // A page whose text contains "wrong" ends the loop before any parsing, and
                    // nothing is written for it.
                    moveNext = !err;
                    if (!err)
                    {
                        // ResolverAndOutput is asked for the item pic divs inside the result list.
                        // Its text is stripped of '~' and split on '$', giving one piece per entry
                        // plus a final piece that the loop below skips.
                        string test = Common.ResolverAndOutput(all, "<ul><li class=\"clearfix\">", "</ul>", "<div class=\"listitem pic\"(?<content>.+?)</div>", 1, false);
                        string[] ss1 = test.Replace("~", "").Split('$');
                        // A split of two pieces or fewer (at most one entry) is still processed,
                        // but it is the last page fetched.
                        moveNext = ss1.Length > 2;
                        //==遍历所有内容
                        for (int i = 0; i < ss1.Length - 1; i++)
                        {
                            //进度
                            SetLableText("进度：当前正在分析第" + page + " 页,第" + (i + 1) + "条数据", lbJD, this);
                            // A row is made for each entry but added only after the cover is
                            // saved; a skipped entry leaves no row.
                            dr = dt.NewRow();
                            //主表处理
                            string book_url = Common.JieQuString(ss1[i], "<a href=\"", "\"");
                            string p_url = Common.JieQuString(ss1[i], "<img src=\"", "\"");
                            // With no '/' in the image source, the entry is not treated as a book,
                            // and the break below drops the rest of this page; the XML is still
                            // written and the next page still requested.
                            int index = p_url.LastIndexOf('/');
                            if (index >= 0)
                            {
                                //== 下载图片
                                string p_name = Path.GetFileName(p_url.Substring(index, p_url.Length - index).Replace("/", ""));
                                string save_path = GetImageSavePath("E:\\抓数据\\当当网图书图片", p_name);
                                if (save_path == null)
                                {
                                    // A name that resolves outside the image folder yields null,
                                    // and the entry is skipped without a row.
                                    continue;
                                }
                                System.Net.WebClient myWebClient = new System.Net.WebClient();
                                // The cover is saved before the detail page is read, so an image
                                // file can exist for a book whose details come back empty.
                                myWebClient.DownloadFile(p_url, save_path);
                                //先到链接里取
                                string book_all = Common.Get_HttpAll(book_url, "gb2312");
                                //判断是否已取完数据
                                err = book_all.Contains("wrong");
                                // If the detail page contains "wrong", the row is still added
                                // below, but every column is empty, fileName included.
                                if (!err)
                                {
                                    dr["price"] = Common.JieQuString(book_all, "<b id=\"d_price\" class=\"d_price \"><span class=\"yen\">&yen;</span>", "</b>");
                                    string author = Common.JieQuString(book_all, "<li><span class=\"c1\"><span class=\"ws2\">作 者：</span>", "</span></li>");
                                    // Author link texts are cut from the author line. Each "$~"
                                    // becomes a comma and leftover anchor markup is removed, so
                                    // two authors read as A,B.
                                    string authorRes = Common.ResolverAndOutput(author, "", "", "target=\"_blank\">(?<content>.+?)</a>", 1, false).Replace("$~", ",").Replace("target=\"_blank\">", "").Replace("</a>", "");
                                    dr["author"] = authorRes;
                                    // The publisher line is cut first, then its link text between
                                    // '>' and '</a>'.
                                    dr["publish"] = Common.JieQuString(Common.JieQuString(book_all, "<li><span class=\"c1\"><span class=\"ws1\">出 版 社：</span>", "</span></li>"), ">", "</a>");
                                    dr["publishDate"] = Common.JieQuString(book_all, "<li><span class=\"c1\">出版时间：", "</span></li>");
                                    dr["publishCount"] = Common.JieQuString(book_all, "<span class=\"c3\"><span class=\"ws2\">版 次：</span>", "</span>");
                                    dr["pageNum"] = Common.JieQuString(book_all, "<span class=\"c3\"><span class=\"ws2\">页 数：</span>", "</span>");
                                    dr["length"] = Common.JieQuString(book_all, "<span class=\"c3\"><span class=\"ws2\">字 数：</span>", "</span>");
                                    dr["fileName"] = p_name;
                                }
                                dt.Rows.Add(dr);
                            }
                            else
                            {
                                break;
                            }
                        }
                        //写xml文件
                        ds.Tables.Add(dt.Copy());     
                        string savePath = "E:\\抓数据\\当当网图书.xml";
                        ds.WriteXml(savePath);
                        // Needed before the next page: adding a second table named tbl to the same
                        // DataSet throws DuplicateNameException.
                        ds.Tables.Clear();
                        //下一页
                        page++;
                    }//end with err
                }
            }
            catch (Exception oe)
            {
                // The message box is shown from the worker thread, and DoWork then ends normally,
                // so RunWorkerCompleted still announces the XML file.
                MessageBox.Show("代码异常:" + oe);
            }
        }
        /// <summary>
        /// 返回图片在目录内的保存路径，不在目录内时返回 null
        /// </summary>
        private static string GetImageSavePath(string folder, string p_name)
        {
            // Both paths are made absolute so '..' segments are resolved before comparing. The
            // result must be longer than the folder and start with it, ignoring case. So 123.jpg
            // maps into the folder, while ..\x.jpg resolves outside and gives null.
            string baseDir = Path.GetFullPath(folder);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, p_name));
            if (fullPath.Length > baseDir.Length && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath;
            }
            return null;
        }
        /// <summary>
        /// 抓数据完成-backgroundWorker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //停止计时器
            timer1.Stop();
            // Runs on the UI thread after DoWork returns, whether paging ended on a "wrong" page,
            // a short page or an exception.
            timer1.Enabled = false;
            MessageBox.Show("ok,见 E:\\抓数据\\当当网图书.xml");
        }
        #endregion
    }
}
