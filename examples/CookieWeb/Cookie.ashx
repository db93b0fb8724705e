<%@ WebHandler Language="C#" Class="CookieHandler" %>
using System.Web;

/// <summary>Calls Handler_RENTELIO.Cookie as the query says: op=set|get|del, name, value, days.</summary>
public class CookieHandler : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        var cookie = new Handler_RENTELIO.Cookie();
        string name = context.Request.QueryString["name"];
        context.Response.ContentType = "text/plain";
        switch (context.Request.QueryString["op"])
        {
            case "set":
                context.Response.Write(cookie.setCookie(name, context.Request.QueryString["value"], int.Parse(context.Request.QueryString["days"] ?? "1")));
                break;
            case "get":
                context.Response.Write(cookie.getCookie(name) ?? "(null)");
                break;
            case "del":
                context.Response.Write(cookie.delCookie(name));
                break;
            default:
                context.Response.StatusCode = 400;
                context.Response.Write("op must be set, get or del");
                break;
        }
    }
}
