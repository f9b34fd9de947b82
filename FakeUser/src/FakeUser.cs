using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FakeUser
{
    /// <summary>
    /// 假用户的信息
    /// </summary>
    public class FakeUserInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 用户的头像
        /// </summary>
        public BitmapImage Avatar { get; set; }
    }

    /// <summary>
    /// 用户制造器
    /// </summary>
    public static class UserCreator
    {
        /// <summary>
        /// 随机对象
        /// </summary>
        private static readonly Random random;
        /// <summary>
        /// 用户名集合
        /// </summary>
        private static readonly List<string> Names;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static UserCreator()
        {
            // One shared Random instance. Callers lock on it before use, so concurrent calls
            // do not corrupt its state.
            random = new Random();

            Names = new List<string>();
            // The resource is read as UTF-16 (Encoding.Unicode), so Names.txt must be saved in
            // that encoding.
            using (var sr = new StreamReader(Application.GetResourceStream(new Uri("pack://application:,,/FakeUser;component/Names.txt", UriKind.Absolute)).Stream, Encoding.Unicode))
            {
                var names = sr.ReadToEnd();

                // Splits on both Windows and Unix line endings and drops blank lines. Names[id]
                // later assumes at least 100 entries here.
                Names.AddRange(names.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// 随机创建一个用户
        /// </summary>
        public static FakeUserInfo GetNewUserInfo()
        {
            FakeUserInfo fakeUserInfo = new FakeUserInfo();

            //指定一个随机ID
            int id;
            lock (random)
            {
                id = random.Next(0, 100);
            }

            //获取随机用户名
            string name = Names[id];

            //装载
            fakeUserInfo.ID = id;
            fakeUserInfo.Name = name;

            // Runs the BitmapImage creation on the UI thread and blocks until it finishes. The
            // image therefore belongs to the dispatcher thread, and callers on other threads get
            // it only after loading. Application.Current must exist.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //随机获取一个头像
                BitmapImage avatar = new BitmapImage(new Uri($"pack://application:,,/FakeUser;component/Avatars/{id}.jpeg", UriKind.Absolute));

                //装载
                fakeUserInfo.Avatar = avatar;
            }));

            return fakeUserInfo;
        }
    }

}
