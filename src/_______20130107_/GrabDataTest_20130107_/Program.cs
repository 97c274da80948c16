using System;
using System.Windows.Forms;
using System.IO;
namespace GrabDataTest
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            //建立目录
            Directory.CreateDirectory("E:\\抓数据\\中关村三星手机图片");
            Directory.CreateDirectory("E:\\抓数据\\当当网图书图片");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ZolCellPhone());
        }
    }
}
