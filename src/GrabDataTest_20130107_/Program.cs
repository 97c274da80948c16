/*
 * Ensures the output folders exist, then runs one scraper form. The form is the GrabDataTest class
 * named by the first argument, or ZolCellPhone when no argument is given. An unknown name makes
 * Type.GetType return null, so CreateInstance throws.
 */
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
        static void Main(string[] args)
        {
            //建立目录
            Directory.CreateDirectory("E:\\抓数据\\中关村三星手机图片");
            Directory.CreateDirectory("E:\\抓数据\\当当网图书图片");
            Directory.CreateDirectory("E:\\grabData");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            //第一个参数为窗体类名（MicrosoftBook、ShenZenA），无参数时打开 ZolCellPhone
            Application.Run(args.Length > 0 ? (Form)Activator.CreateInstance(Type.GetType("GrabDataTest." + args[0])) : new ZolCellPhone());
        }
    }
}
