// Stand-in for the ERP web server, answering on 127.0.0.1 from what it is sent:
//   ErpServer.exe PORT [CODEPAGE]
// GET .../ishop_cePCL.php: the printable document for SESSIONID, DELTA and TEXTID.
// GET of any other path: a page naming the path and query, with a link to a PCL page.
// POST urlencoded: XML, a row per field with its name and value, decoded in CODEPAGE (UTF-8).
// POST multipart/form-data (lines end in "\n" or "\r\n"): XML, a row per part with name, filename, bytes.
// Each request is logged to standard output as "METHOD raw-url".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace ErpServer
{
	public static class Program
	{
		private static Encoding codepage = Encoding.UTF8;
		private static readonly Encoding latin1 = Encoding.GetEncoding(28591);

		public static void Main(string[] args)
		{
			if (args.Length > 1) codepage = Encoding.GetEncoding(int.Parse(args[1]));
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1:" + args[0]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				Console.WriteLine(request.HttpMethod + " " + request.RawUrl);
				string type = "text/html; charset=utf-8";
				string answer;
				if (request.HttpMethod == "POST")
				{
					type = "text/xml; charset=utf-8";
					if (request.ContentType.StartsWith("multipart/form-data"))
						answer = Parts(request);
					else
						answer = Fields(request);
				}
				else if (request.Url.AbsolutePath.EndsWith("ishop_cePCL.php"))
					answer = PrintDocument(request.QueryString);
				else
					answer = Page(request);
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = type;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		private static string Html(string s)
		{
			return HttpUtility.HtmlEncode(s);
		}

		private static string Value(NameValueCollection query, string key, string otherwise)
		{
			return query[key] ?? otherwise;
		}

		private static string PrintDocument(NameValueCollection query)
		{
			return "<html><body><h1>Document " + Html(Value(query, "TEXTID", "")) + "</h1>" +
				"<p>Session " + Html(Value(query, "SESSIONID", "")) +
				", delta " + Html(Value(query, "DELTA", "")) + "</p></body></html>";
		}

		private static string Page(HttpListenerRequest request)
		{
			NameValueCollection query = request.QueryString;
			string pcl = "list.php?SESSIONID=" + Value(query, "SESSIONID", "1") +
				"&DELTA=" + Value(query, "DELTA", "0") + "&TEXTID=" + Value(query, "TEXTID", "1") + "&PCL=true";
			return "<html><body><p>Page " + Html(request.Url.AbsolutePath + request.Url.Query) + "</p>" +
				"<a href=\"" + Html(pcl) + "\">Print</a></body></html>";
		}

		private static string Fields(HttpListenerRequest request)
		{
			string body = new StreamReader(request.InputStream, codepage).ReadToEnd();
			List<string[]> rows = new List<string[]>();
			foreach (string pair in body.Split('&'))
			{
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				if (eq < 0) eq = pair.Length;
				rows.Add(new string[] {
					HttpUtility.UrlDecode(pair.Substring(0, eq), codepage),
					HttpUtility.UrlDecode(pair.Substring(Math.Min(eq + 1, pair.Length)), codepage) });
			}
			return Rows(new string[] { "name", "value" }, rows);
		}

		private static string Parts(HttpListenerRequest request)
		{
			string boundary = request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);
			// Latin-1 maps each byte to one char, so lengths below are byte counts.
			string[] parts = latin1.GetString(body.ToArray()).Split(new string[] { "--" + boundary }, StringSplitOptions.None);
			List<string[]> rows = new List<string[]>();
			for (int i = 1; i < parts.Length && !parts[i].StartsWith("--"); i++)
			{
				// Each part is a line end, its headers, a blank line, its content and a line end.
				string part = parts[i];
				string eol = part.StartsWith("\r\n") ? "\r\n" : "\n";
				int blank = part.IndexOf(eol + eol);
				string headers = codepage.GetString(latin1.GetBytes(part.Substring(0, blank)));
				Match name = Regex.Match(headers, "; name=\"([^\"]*)\"");
				Match file = Regex.Match(headers, "; filename=\"([^\"]*)\"");
				rows.Add(new string[] {
					name.Groups[1].Value,
					file.Success ? file.Groups[1].Value : null,
					(part.Length - blank - 3 * eol.Length).ToString() });
			}
			return Rows(new string[] { "name", "filename", "bytes" }, rows);
		}

		private static string Rows(string[] columns, List<string[]> rows)
		{
			StringWriter text = new StringWriter();
			using (XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				xml.WriteStartElement("fields");
				foreach (string[] row in rows)
				{
					xml.WriteStartElement("field");
					for (int c = 0; c < columns.Length; c++)
						if (row[c] != null) xml.WriteElementString(columns[c], row[c]);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
			}
			return text.ToString();
		}
	}
}
