/*
 * Drives the CookieWeb example through Program.Request with a query string and an optional Cookie
 * header, then checks the response body and its Set-Cookie headers. Request fixes the site folder,
 * and Expires reads a cookie's expiry date as UTC so it can be compared with DateTime.UtcNow.
 */
using System;
using System.Globalization;
using System.Linq;
using CookieWeb;
using Xunit;

namespace Handler.Tests
{
    /// <summary>Handler_RENTELIO.Cookie inside ASP.NET, hosted in its own AppDomain by the CookieWeb example.</summary>
    public class CookieTests
    {
        static Response Request(string query, string cookieHeader = null)
        {
            return Program.Request(Checkout.Folder("examples", "CookieWeb"), query, cookieHeader);
        }

        static DateTime Expires(string setCookie)
        {
            // Single fails the test unless exactly one expires attribute is present; Substring(8)
            // drops the "expires=" prefix.
            string expires = setCookie.Split(';').Select(p => p.Trim()).Single(p => p.StartsWith("expires=")).Substring(8);
            // The "r" format parses RFC 1123 dates such as "Tue, 01 Jan 2030 00:00:00 GMT".
            return DateTime.ParseExact(expires, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        [Fact]
        public void SetCookieSendsTheValueAndNoFormsTicket()
        {
            Response response = Request("op=set&name=user&value=alice&days=7");
            Assert.Equal("True", response.Body);
            string value = response.SetCookies.Single(c => c.StartsWith("user="));
            Assert.StartsWith("user=alice;", value);
            // A ten-minute window around seven days from now absorbs the time taken by the
            // request.
            Assert.InRange(Expires(value), DateTime.UtcNow.AddDays(7).AddMinutes(-5), DateTime.UtcNow.AddDays(7).AddMinutes(5));
            Assert.DoesNotContain(response.SetCookies, c => c.StartsWith(".COOKIEWEB="));
        }

        [Fact]
        public void GetCookieReadsTheRequestCookie()
        {
            Assert.Equal("alice", Request("op=get&name=user", "theme=dark; user=alice").Body);
            // With no Cookie header the missing cookie comes back as "(null)".
            Assert.Equal("(null)", Request("op=get&name=user").Body);
        }

        [Fact]
        public void DelCookieSendsTheCookieExpired()
        {
            Response response = Request("op=del&name=user");
            Assert.Equal("True", response.Body);
            // Single also proves that deleting sends exactly one Set-Cookie header.
            string expired = response.SetCookies.Single();
            Assert.StartsWith("user=;", expired);
            // An expiry in the past is what makes a browser drop the cookie.
            Assert.True(Expires(expired) < DateTime.UtcNow);
        }
    }
}
