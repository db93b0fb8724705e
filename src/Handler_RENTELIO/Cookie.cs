/*
 * Reads, writes and expires cookies through HttpContext.Current, so each method needs an active
 * ASP.NET request. setCookie and delCookie both queue a cookie on the response, differing only in
 * expiry. getCookie reads what the browser sent with the request. The two writers turn any
 * exception into a false return.
 */
using System;
using System.Web;

namespace Handler_RENTELIO
{
    public  class Cookie
    {
        /// <summary>
        /// cookie设置
        /// </summary>
        public bool setCookie(string strName, string strValue, int strDay)
        {
            try
            {
                HttpCookie Cookie = new HttpCookie(strName);
                // strDay is a count of days from now, so 7 keeps the cookie a week, while 0 or a
                // negative number gives an expiry that is already due.
                Cookie.Expires = DateTime.Now.AddDays(strDay);
                Cookie.Value = strValue;
                HttpContext.Current.Response.Cookies.Add(Cookie);
                return true;
            }
            catch
            {
                // Any failure ends here, including the NullReferenceException raised when there is
                // no current HttpContext.
                return false;
            }
        }
        /// <summary>
        /// cookie读取
        /// </summary>
        public string getCookie(string strName)
        {
            HttpCookie Cookie = HttpContext.Current.Request.Cookies[strName];
            // Null means the browser sent no cookie of that name.
            if (Cookie != null)
            {
                return Cookie.Value.ToString();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// cookie删除
        /// </summary>
        public bool delCookie(string strName)
        {
            try
            {
                HttpCookie Cookie = new HttpCookie(strName);
                // A past expiry makes the browser discard its stored cookie of the same name; the
                // cookie carries no value.
                Cookie.Expires = DateTime.Now.AddDays(-1);
                HttpContext.Current.Response.Cookies.Add(Cookie);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
