/*
 * Scrapes paged phone listings into an XML file and a folder of product images, while the form
 * shows a running clock and a progress label. The button starts a one-second timer and a
 * BackgroundWorker. DoWork fetches list pages from 1 upward, splits each page into item blocks,
 * downloads each item's image and fills one row per item from the block text alone. The table
 * grows across pages and is rewritten to a fixed XML path after each page. Paging stops on a page
 * containing "wrong", a short page, or any exception.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace GrabDataTest
{
    public partial class ZolCellPhone : Form
    {
        #region 1---构造
        public ZolCellPhone()
        {
            InitializeComponent();
        }
        #endregion
         #region 2---事件
        #region 2.1---计时器事件
        /// <summary>
        /// Seconds counted by timer1 ticks. It is never reset, so a later run continues from the
        /// earlier total.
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
            // Shifted by one before formatting, so tick 1 shows 00:00:02 and tick 59 shows
            // 00:01:00.
            s = s + 1;
            TimeSpan ts = new TimeSpan(0, 0, s);
            string hh = ts.Hours < 10 ? ts.Hours.ToString().Trim().PadLeft(2, '0') : ts.Hours.ToString();
            string mm = ts.Minutes < 10 ? ts.Minutes.ToString().Trim().PadLeft(2, '0') : ts.Minutes.ToString();
            string ss = ts.Seconds < 10 ? ts.Seconds.ToString().Trim().PadLeft(2, '0') : ts.Seconds.ToString();
            return string.Format("{0}:{1}:{2}", hh, mm, ss);
        }
        #endregion

        #region 2.2---设置标签内容的委托执行方法
        private delegate void SetText(string displayString, Label lbl, Form ui);
        /// <summary>
        /// 设置标签内容
        /// </summary>
        /// <param name="str">内容</param>
        /// <param name="lb">标签</param>
        /// <param name="fui">来源窗体</param>
        public static void SetLableText(string str, Label lb, Form fui)
        {
            // On the worker thread, the call is re-sent through the form's Invoke and runs again
            // on the UI thread, where the else branch sets the text. The worker waits until that
            // finishes.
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
                // RunWorkerAsync throws on a busy worker, so clicks during a run are ignored.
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
                // String columns, each filled with text cut from an item block.
                dt.Columns.Add("name");
                dt.Columns.Add("price");
                dt.Columns.Add("fileName");
                dt.Columns.Add("model");
                dt.Columns.Add("type");
                DataRow dr;
                int page = 1;
                bool moveNext = true;
                //==第3步：下载全部内容===直到获取：下一页无链接
                while (moveNext)
                {
                    // Only the page number in the file name changes between requests.
                    string url = "http://detail.zol.com.cn/cell_phone_index/subcate57_98_list_" + page.ToString() + ".html";
                    string all = Common.Get_HttpAll(url, "GB2312");
                    //判断是否已取完数据
                    bool err = all.Contains("wrong");
                    // A page containing "wrong" ends paging before parsing, and nothing is written
                    // for it.
                    moveNext = !err;
                    if (!err)
                    {
                        // Each item block runs from the list-item div to the text just before the
                        // price-query link. Blocks are split on '$' after '~' is removed, and the
                        // last piece is not an item.
                        string test = Common.ResolverAndOutput(all, "", "", "<div class=\"list-item clearfix\">(?<content>.+?)target=\"_blank\">查询底价</a>", 1, false);
                        string[] ss1 = test.Replace("~", "").Split('$');
                        // Two pieces or fewer (at most one item) are still processed, but this
                        // becomes the last page fetched.
                        moveNext = ss1.Length > 2;
                        //==遍历所有内容
                        for (int i = 0; i < ss1.Length - 1; i++)
                        {
                            //进度
                            SetLableText("进度：当前正在分析第" + page + " 页,第" + (i + 1) + "条数据", lbJD, this);
                            // The row is added only after the image is saved, so a skipped item
                            // leaves no row.
                            dr = dt.NewRow();
                            //主表处理
                            string p_url = Common.JieQuString(ss1[i],"<div class=\"pic-box SP\" data-rel=\"", "\">");
                            // The image URL comes from the pic-box data-rel attribute. Without a
                            // '/', the break below drops the rest of this page; the XML is still
                            // written and the next page still requested.
                            int index = p_url.LastIndexOf('/');
                            if (index >= 0)
                            {
                                //== 下载图片
                                string p_name = Path.GetFileName(p_url.Substring(index, p_url.Length - index).Replace("/", ""));
                                string save_path = GetImageSavePath("E:\\抓数据\\中关村三星手机图片", p_name);
                                if (save_path == null)
                                {
                                    // A name resolving outside the image folder yields null, and
                                    // the item is skipped.
                                    continue;
                                }
                                System.Net.WebClient myWebClient = new System.Net.WebClient();
                                // No second page is fetched here. Name, price and the network
                                // fields all come from the item block itself.
                                myWebClient.DownloadFile(p_url, save_path); 
                                // The heading is cut first, then its link text between '>' and
                                // '</a>'.
                                dr["name"] = Common.JieQuString(Common.JieQuString(ss1[i], "<h3>", "</h3>"),">","</a>");
                                dr["price"] = Common.JieQuString(ss1[i], "<span class=\"price\">￥<b class=''>", "</b></span>");
                                dr["fileName"] = p_name;
                                dr["model"] = Common.JieQuString(ss1[i], "<span>网络模式：</span>", "</li>");
                                dr["type"] = Common.JieQuString(ss1[i], "<span>网络类型：</span>", "</li>");
                                dt.Rows.Add(dr);
                            }
                            else
                            {
                                break;
                            }
                        }
                        //写xml文件
                        ds.Tables.Add(dt.Copy());
                        string savePath = "E:\\抓数据\\中关村三星手机.xml";
                        ds.WriteXml(savePath);
                        // Needed before the next page, because a second table named tbl in the
                        // same DataSet throws DuplicateNameException. dt itself keeps every row,
                        // so each write holds all pages so far.
                        ds.Tables.Clear();
                        //下一页
                        page++;
                    }//end with err
                }
            }
            catch (Exception oe)
            {
                // DoWork ends normally after this message, so RunWorkerCompleted still reports the
                // file.
                MessageBox.Show("代码异常:" + oe);
            }
        }
        /// <summary>
        /// 返回图片在目录内的保存路径，不在目录内时返回 null
        /// </summary>
        private static string GetImageSavePath(string folder, string p_name)
        {
            // Both paths are made absolute so '..' is resolved before comparing. The result must
            // be longer than the folder and start with it, ignoring case. So 456.jpg maps inside
            // the folder, while ..\y.jpg resolves outside and gives null.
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
            // Runs on the UI thread after DoWork returns, however paging ended.
            timer1.Enabled = false;
            MessageBox.Show("ok,见 E:\\抓数据\\中关村三星手机.xml");
        }
        #endregion
    }
}
