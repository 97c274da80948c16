/*
 * Scrapes a paged stock list table into an XML file, one row per stock, while the form shows a
 * running clock and a progress label. The button starts a one-second timer and a BackgroundWorker.
 * DoWork fetches pages from 1 upward, splits each page's first table into rows and cells, and
 * appends rows to one DataTable that grows across pages. After each page the whole table is
 * rewritten to a fixed XML path. Paging ends on a page containing "wrong", a page with too few
 * rows, or any exception.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace GrabDataTest
{
    public partial class ShenZenA : Form
    {
        public ShenZenA()
        {
            InitializeComponent();
        }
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
            // on the UI thread, where the else branch sets the text. The worker waits until the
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
                // Eleven string columns, filled below from cells 0 to 10 of each table row in this
                // order.
                dt.Columns.Add("code");
                dt.Columns.Add("name");
                dt.Columns.Add("lastPrice");
                dt.Columns.Add("asc");
                dt.Columns.Add("ascValue");
                dt.Columns.Add("volume");
                dt.Columns.Add("amount");
                dt.Columns.Add("open");
                dt.Columns.Add("yesterday");
                dt.Columns.Add("low");
                dt.Columns.Add("high");
                DataRow dr;
                int page = 1;
                bool moveNext = true;
                //==第3步：下载全部内容===直到获取：下一页无链接
                while (moveNext)
                {
                    // Only the p value changes between requests.
                    string url = "http://app.finance.ifeng.com/list/stock.php?t=sa&f=chg_pct&o=desc&p=" + page.ToString();
                    string all = Common.Get_HttpAll(url, "utf-8");
                    bool err = all.Contains("wrong");
                    // A page containing "wrong" ends paging before parsing, and nothing is written
                    // for it.
                    moveNext = !err;
                    if (!err)
                    {
                        // Only the first <table> span of the page is parsed. Its <tr> bodies are
                        // then split on '$' into aArray after removing '~'.
                        string test = Common.JieQuString(all, "<table", "</table>");
                        string test2 = Common.ResolverAndOutput(test, "", "", "<tr>(?<content>.+?)</tr>", 1, false);
                        string[] aArray = test2.Replace("~", "").Split('$');
                        // Row 0 is the header and the last two pieces are skipped. So 5 pieces
                        // give rows 1 and 2, 4 pieces give row 1, and 3 or fewer give no rows and
                        // stop paging after this page.
                        moveNext = aArray.Length > 3;
                        //==遍历所有内容
                        //跳过标题行
                        for (int i = 1; i < aArray.Length - 2; i++)//==遍历所有内容
                        {
                            //进度
                            SetLableText("进度：当前正在分析第" + page + " 页,第" + i + "条数据", lbJD, this);
                            //行处理
                            string tr = Common.ResolverAndOutput(aArray[i], "", "", "<td>(?<content>.+?)</td>", 1, false);
                            // Cells are split the same way with the td tags stripped. A row with
                            // fewer than 11 cells throws IndexOutOfRangeException below, which the
                            // catch turns into the end of the whole run.
                            string[] tdArray1 = tr.Replace("~", "").Replace("<td>","").Replace("</td>","").Split('$');
                            dr = dt.NewRow();
                            // Code and name sit inside links and most numbers inside spans, so
                            // each is cut between '>' and the closing tag. Volume, amount and
                            // yesterday are stored as the raw cell text.
                            dr["code"] = Common.JieQuString(tdArray1[0],">","</a>");
                            dr["name"] = Common.JieQuString(tdArray1[1], ">", "</a>");
                            dr["lastPrice"] = Common.JieQuString(tdArray1[2], ">", "</span>");
                            dr["asc"] = Common.JieQuString(tdArray1[3], ">", "</span>");
                            dr["ascValue"] = Common.JieQuString(tdArray1[4], ">", "</span>");
                            dr["volume"] = tdArray1[5];
                            dr["amount"] = tdArray1[6];
                            dr["open"] = Common.JieQuString(tdArray1[7], ">", "</span>");
                            dr["yesterday"] = tdArray1[8];
                            dr["low"] = Common.JieQuString(tdArray1[9], ">", "</span>");
                            dr["high"] = Common.JieQuString(tdArray1[10], ">", "</span>");
                            dt.Rows.Add(dr);
                        }
                        //写xml文件
                        ds.Tables.Add(dt.Copy());
                        string savePath = "E:\\grabData\\深圳A股.xml";
                        ds.WriteXml(savePath);
                        // Needed before the next page, because adding a second table named tbl to
                        // the DataSet throws DuplicateNameException.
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
            MessageBox.Show("ok,见 E:\\grabData\\深圳A股.xml");
        }
        #endregion
    }
}
