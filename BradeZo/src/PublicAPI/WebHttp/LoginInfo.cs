namespace BradeZo.PublicAPI.WebHttp
{
    public partial class BSFrameModule
    {

        /// <summary>
        /// 登录信息类
        /// </summary>
        public class LoginInfo
        {
            /// <summary>
            /// 用户名
            /// </summary>
            public string Name { get; set; }
        }

    }
}
