/*
 * Runs the grabbing of three forms end to end by calling each form's private
 * backgroundWorker1_DoWork through reflection. During the call, WebRequest.DefaultWebProxy points
 * at a local SiteServer that builds pages from catalogue.xml, two items a page. Each test then
 * reads the xml the form wrote and compares it row by row with the catalogue. Other tests point
 * the proxy at a closed port, or at a listener that never answers, to check that the work ends and
 * that a second click throws nothing. The current directory and the default proxy are
 * process-wide, hence tests run one at a time.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using GrabDataTest;
using Sites;
using Xunit;

//工作目录与默认代理是全进程的：测试不并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GrabDataTest_20130107_.Tests
{
    /// <summary>
    /// 三个窗体的抓数据：对替身网站（stubs/Sites）运行窗体自己的 backgroundWorker1_DoWork
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Where "\" is not a path separator, these are single relative names, so they resolve
        /// inside the current directory that RunJob sets.
        /// </summary>
        private const string ZolPictures = "E:\\抓数据\\中关村三星手机图片";
        private const string BookPictures = "E:\\抓数据\\当当网图书图片";

        /// <summary>
        /// Gives a new DataSet on each call, so a test may change rows without touching the copy
        /// used for the expected values.
        /// </summary>
        private static DataSet Catalogue()
        {
            DataSet catalogue = new DataSet();
            catalogue.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"));
            return catalogue;
        }

        /// <summary>
        /// 在新的工作目录里，对每页 2 条的替身网站运行窗体的抓数据，返回它写的 xml 的行
        /// </summary>
        private static DataRow[] RunJob(Form form, DataSet catalogue, string xmlPath)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Each run gets an empty current directory, so relative paths the form writes to
            // cannot meet files from an earlier run.
            Directory.SetCurrentDirectory(folder);
            // The folders that the pictures and the xml are later looked for in are made before
            // the form runs.
            Directory.CreateDirectory(ZolPictures);
            Directory.CreateDirectory(BookPictures);
            Directory.CreateDirectory("E:\\grabData");
            int port = FreePort();
            SiteServer server = new SiteServer(catalogue, 2);
            server.Start(port);
            // Requests made through the default proxy now reach the server, which picks the page
            // by the host and path in the URL.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                using (form)
                {
                    // The work runs synchronously on the test thread with a null sender. The form
                    // is disposed and the server stopped even if the work throws, in which case
                    // the exception arrives wrapped in TargetInvocationException.
                    Call(form, "backgroundWorker1_DoWork", null, new DoWorkEventArgs(null));
                }
            }
            finally
            {
                server.Stop();
            }
            DataSet written = new DataSet();
            written.ReadXml(xmlPath);
            // The form's xml holds its items in a table named "tbl"; rows are returned in file
            // order for index-by-index comparison.
            return written.Tables["tbl"].Rows.Cast<DataRow>().ToArray();
        }

        private static int FreePort()
        {
            // Port 0 makes the system assign a free port, which is released before return so the
            // caller can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        private static object Call(Form form, string method, object sender, EventArgs e)
        {
            // Only private instance methods are found; the arguments take the (sender, e) shape of
            // an event handler.
            return form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { sender, e });
        }

        private static string Value(DataRow row, string column)
        {
            // Convert.ToString turns DBNull into "", so an empty cell compares equal to an empty
            // string on either side.
            return Convert.ToString(row[column]);
        }

        [Fact]
        public void ZolCellPhone_WritesEveryPhoneAndSavesItsPicture()
        {
            // One catalogue copy gives the expected rows and a second one feeds the server.
            DataRow[] phones = Catalogue().Tables["phone"].Rows.Cast<DataRow>().ToArray();
            DataRow[] rows = RunJob(new ZolCellPhone(), Catalogue(), "E:\\抓数据\\中关村三星手机.xml");
            Assert.Equal(phones.Length, rows.Length);
            for (int i = 0; i < phones.Length; i++)
            {
                foreach (string column in new[] { "name", "price", "model", "type" })
                {
                    Assert.Equal(Value(phones[i], column), Value(rows[i], column));
                }
                // The saved name is the last segment of the picture URL, e.g. ".../a/b.jpg" gives
                // "b.jpg".
                Assert.Equal(Path.GetFileName(Value(phones[i], "pic")), Value(rows[i], "fileName"));
                Assert.True(File.Exists(Path.Combine(ZolPictures, Value(rows[i], "fileName"))));
            }
        }

        [Fact]
        public void MicrosoftBook_WritesEveryBookFromItsOwnPageAndSavesItsPicture()
        {
            DataRow[] books = Catalogue().Tables["book"].Rows.Cast<DataRow>().ToArray();
            DataRow[] rows = RunJob(new MicrosoftBook(), Catalogue(), "E:\\抓数据\\当当网图书.xml");
            Assert.Equal(books.Length, rows.Length);
            for (int i = 0; i < books.Length; i++)
            {
                foreach (string column in new[] { "price", "publish", "publishDate", "publishCount", "pageNum", "length" })
                {
                    Assert.Equal(Value(books[i], column), Value(rows[i], column));
                }
                //作者以 "," 连接，最后一个后面也有 ","
                Assert.Equal(Value(books[i], "author") + ",", Value(rows[i], "author"));
                Assert.Equal(Path.GetFileName(Value(books[i], "pic")), Value(rows[i], "fileName"));
                Assert.True(File.Exists(Path.Combine(BookPictures, Value(rows[i], "fileName"))));
            }
        }

        [Fact]
        public void ShenZenA_WritesEveryStockWithEmptyCellsAligned()
        {
            DataTable stocks = Catalogue().Tables["stock"];
            DataRow[] rows = RunJob(new ShenZenA(), Catalogue(), "E:\\grabData\\深圳A股.xml");
            Assert.Equal(stocks.Rows.Count, rows.Length);
            for (int i = 0; i < rows.Length; i++)
            {
                foreach (DataColumn column in stocks.Columns)
                {
                    // Every catalogue column is compared, empty ones included, so an empty cell in
                    // the page must not shift later values into another column.
                    Assert.Equal(Value(stocks.Rows[i], column.ColumnName), Value(rows[i], column.ColumnName));
                }
            }
        }

        [Theory]
        [InlineData(typeof(ZolCellPhone), "phone", "E:\\抓数据\\中关村三星手机.xml")]
        [InlineData(typeof(MicrosoftBook), "book", "E:\\抓数据\\当当网图书.xml")]
        public void PictureAddressNamingNoFile_SkipsThatItemAndTheRestGoOn(Type form, string table, string xmlPath)
        {
            DataSet catalogue = Catalogue();
            DataRow[] items = catalogue.Tables[table].Rows.Cast<DataRow>().ToArray();
            // An address ending in "/" has no file name, and the server answers 404 for it; the
            // expected names are the remaining items in order, so the grab must skip this one and
            // go on.
            items[0]["pic"] = "http://img.example.com/pictures/";
            DataRow[] rows = RunJob((Form)Activator.CreateInstance(form), catalogue, xmlPath);
            Assert.Equal(items.Skip(1).Select(item => Path.GetFileName(Value(item, "pic"))), rows.Select(row => Value(row, "fileName")));
        }

        /// <summary>
        /// 网站连不上（Get_HttpAll 返回 "wrong"）时抓数据结束，不再反复取同一页
        /// </summary>
        [Theory]
        [InlineData(typeof(ZolCellPhone))]
        [InlineData(typeof(MicrosoftBook))]
        [InlineData(typeof(ShenZenA))]
        public void SiteUnreachable_GrabEnds(Type form)
        {
            // The proxy points at a released port, so each request fails and Get_HttpAll returns
            // "wrong". Running on a task turns a loop that never ends into a failure after 60
            // seconds instead of a hung run.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
            using (Form grab = (Form)Activator.CreateInstance(form))
            {
                Task work = Task.Run(() => Call(grab, "backgroundWorker1_DoWork", null, new DoWorkEventArgs(null)));
                Assert.True(work.Wait(TimeSpan.FromSeconds(60)), "抓数据没有结束");
            }
        }

        /// <summary>
        /// 抓数据进行中再按 获取数据：不出异常，进行中的抓取照常
        /// </summary>
        [Theory]
        [InlineData(typeof(ZolCellPhone))]
        [InlineData(typeof(MicrosoftBook))]
        [InlineData(typeof(ShenZenA))]
        public void ClickWhileGrabbing_IsIgnored(Type form)
        {
            //收下连接却不应答：抓取停在第一页
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // The listening socket completes connections without any Accept, so the first request
            // waits for a reply that never comes and the worker stays busy.
            silent.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
            using (Form grab = (Form)Activator.CreateInstance(form))
            {
                // The field is looked up on the type passed in as form, since it is private to
                // each form.
                BackgroundWorker worker = (BackgroundWorker)form.GetField("backgroundWorker1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grab);
                //不弹出完成的对话框
                worker.RunWorkerCompleted -= (RunWorkerCompletedEventHandler)Delegate.CreateDelegate(typeof(RunWorkerCompletedEventHandler), grab,
                    form.GetMethod("backgroundWorker1_RunWorkerCompleted", BindingFlags.Instance | BindingFlags.NonPublic));
                try
                {
                    Call(grab, "btnGetData_Click", null, EventArgs.Empty);
                    // BackgroundWorker.RunWorkerAsync throws InvalidOperationException while busy,
                    // so this click must not start the worker again; any exception would surface
                    // from Call as TargetInvocationException.
                    Call(grab, "btnGetData_Click", null, EventArgs.Empty);
                    Assert.True(worker.IsBusy);
                }
                finally
                {
                    // Stopped in finally so the port is freed even when an assertion fails.
                    silent.Stop();
                }
            }
        }
    }
}
