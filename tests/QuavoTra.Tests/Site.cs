using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The site that .ci/run starts (at QT_SITEURL), signed in as demo user 2 (张三) through the
    /// sign-in stand-in.
    /// </summary>
    public static class Site
    {
        static readonly string Url = Environment.GetEnvironmentVariable("QT_SITEURL");
        static readonly HttpClient Client = SignIn();

        static HttpClient SignIn()
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
            client.GetAsync(Url + "/Frame/Login.aspx?UserID=2&ReturnUrl=%2F").Result.Dispose();
            return client;
        }

        /// <summary>
        /// GETs a path under QuavoTra.Web, or POSTs the fields (name, value, name, value, …) to it.
        /// </summary>
        public static HttpResponseMessage Send(string path, params object[] fields)
        {
            return fields.Length == 0 ? Client.GetAsync(Url + "/QuavoTra.Web/" + path).Result : PostForm(path, fields);
        }

        static HttpResponseMessage PostForm(string path, object[] fields)
        {
            var form = new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2).Select(i => new KeyValuePair<string, string>(fields[2 * i].ToString(), fields[2 * i + 1].ToString())));
            return Client.PostAsync(Url + "/QuavoTra.Web/" + path, form).Result;
        }

        /// <summary>
        /// The body of an answer, which must be a 200.
        /// </summary>
        public static string Body(HttpResponseMessage response)
        {
            using (response)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        public static string Get(string path) { return Body(Send(path)); }

        /// <summary>
        /// Posts the fields to a path under QuavoTra.Web and returns the body of its answer, which must be a 200.
        /// </summary>
        public static string Post(string path, params object[] fields) { return Body(PostForm(path, fields)); }
    }
}
