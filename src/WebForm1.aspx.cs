/*
 * Sends a signed query for a user's state to a remote HTTP API and writes the request pieces and
 * the reply into the page. Page_Load builds the URL with a sig query value and an Authorization
 * value, then passes both with a JSON body to PostJson. The timestamp field is set once per page
 * instance, so sig and header share it. PostJson posts the UTF-8 body and returns the reply text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Weltaren.net
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        //这些属性实际应用中请从配置文件中读取
        private string _Account = "N000******";
        private string _Secret  = "***-*****";
        private string _Host    = "http://apis.7moor.com";

        //获取时间
        private string _TimeStr = DateTime.Now.ToString("yyyyMMddHHmmss");

        protected void Page_Load(object sender, EventArgs e)
        {
            string _Version = "/v20160818";
            string _Method = "/user/queryUserState/";

            // sig is the MD5 of account, secret and timestamp joined with no separators; GetMd5
            // returns lowercase hex, and ToUpper turns it into uppercase.
            string url   = this._Host + _Version + _Method + this._Account + "?sig=" + GetMd5(this._Account + this._Secret + this._TimeStr).ToUpper();
            // Base64 of UTF-8 "account:timestamp"; it reads the same _TimeStr as sig, so the two
            // values agree.
            string auth  = Convert.ToBase64String(Encoding.UTF8.GetBytes(this._Account + ":" + this._TimeStr));
            // The JSON is built by hand, so any field added here needs escaped quotes.
            string param = "{\"exten\":\"8000\"}";

            string res   = PostJson(url, param, auth);

            // The output order is timestamp, URL with signature, body, header, then reply, each
            // separated by a br tag.
            Response.Write(_TimeStr);
            Response.Write("<br/>");
            Response.Write(url);
            Response.Write("<br/>");
            Response.Write(param);
            Response.Write("<br/>");
            Response.Write(auth);
            Response.Write("<br/>");
            Response.Write(res);
        }

        /// <summary>
        /// 封装MD5到一个方法中
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string GetMd5(string code)
        {
            // The framework hash returns uppercase hex, and ToLower lowercases it.
            var result = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(code, "MD5").ToLower();
            return result;
        }

        /// <summary>
        /// POST请求方法
        /// </summary>
        /// <param name="url_">请求URL地址</param>
        /// <param name="param_">请求参数</param>
        /// <param name="auth_">需要先计算获取的验证密钥</param>
        /// <returns></returns>
        private string PostJson(string url_,string param_,string auth_)
        {
            //请求URL地址，格式参考，https://7moor.com/?page_id=10047
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_);
            //定义请求类型，必须是POST
            request.Method = "POST";
            //定义请求内容的类型
            request.ContentType = "application/json;charset=UTF-8";

            //需要在Http Request的Headers属性中加入Authorization属性，Authorization= Base64BinaryEncode(“用户名:时间戳”)
            request.Headers.Add("Authorization", auth_);

            //将POST内容输出到byte流
            byte[] bs = Encoding.UTF8.GetBytes(param_);

            //设置header长度
            request.ContentLength = bs.Length;

            //写流
            Stream uploadstream = request.GetRequestStream();
            // ContentLength was set from the byte count of bs, not the string length, so non-ASCII
            // bodies still match.
            uploadstream.Write(bs, 0, bs.Length);
            uploadstream.Close();

            //获取返回的信息
            // A reply with an error status is read like any other; no reply at all still throws.
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error statuses that carry a reply are read through the same code below.
                response = (HttpWebResponse)ex.Response;
            }

            //获取返回流
            Stream myResponseStream = response.GetResponseStream();

            StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8);
            // The whole reply is decoded as UTF-8, whatever charset the server declares.
            string retString            = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            response.Close();

            return retString;
        }
    }
}
