// Stand-in for the product web site's maillist.asp, which the licence provider's
// SendMailingListRequest posts to. It serves POST .../maillist.asp on the given port
// (reached through http_proxy) and appends each accepted address to the list file.
// Usage: MailListStub <port> <list file>
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace MailListStub
{
    class MailListServer
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("MailListStub listening on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string reply = null;
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.EndsWith("/maillist.asp"))
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    reply = Register(HttpUtility.ParseQueryString(body), args[1]);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "Not found");
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // Adds the address to the list file, or says what was wrong
        static string Register(NameValueCollection form, string listFile)
        {
            string email = form["email"];
            if (form["sendmail"] != "1")
                return "Error: no mailing list request was made.";
            if (string.IsNullOrEmpty(email) || email.IndexOf('@') == -1)
                return "Error: the email address is not valid.";
            File.AppendAllText(listFile, email + "\t" + form["product"] + Environment.NewLine);
            return "Thank you: " + email + " was added to the mailing list.";
        }
    }
}
