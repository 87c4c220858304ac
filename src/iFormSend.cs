using System;
using System.Net;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;

namespace com.bratanix
{
	/// <summary>
	/// A simple class for sending HTTP request to a web server
	/// It also supports sending files as a mime attachments along the request
	/// A result can be returned as a string or as a DataSet containing an XML
	/// </summary>
	public class iFormSend
	{
		/// <summary>
		/// An input codepage. If not set, UTF-8 is used
		/// </summary>
		private int cp;
		/// <summary>
		/// URL where POST is directed to
		/// </summary>
		private string url;
		/// <summary>
		/// NameValue container for variable, simple POST data
		/// </summary>
		private NameValueCollection vars;
		/// <summary>
		/// NameValue container for filenames, complex POST data. Key is form item
		/// Value is file path in local filesystem.
		/// </summary>
		private NameValueCollection files;
		/// <summary>
		/// a Web request for the above URl
		/// </summary>
		private HttpWebRequest webrq;
		/// <summary>
		/// we'll encode Form POST data in this encoding
		/// </summary>
		private Encoding enc1;

		/// <summary>
		/// After calling .ExecuteXXX() methods, if those failed, this var will contain
		/// an error description.
		/// </summary>
		public string message;

		/// <summary>
		/// A constructor takes a URL where to post FORM data and a name=>value variable
		/// list as a NameValue struct.
		/// received HTML response is converted into System.Data.DataSet, a reflection
		/// of a XML, expected to be received from the server.
		/// The constructor merely initialises class variables.
		/// </summary>
		/// <param name="xurl"></param>
		/// <param name="nvc"></param>
		public iFormSend(string xurl, NameValueCollection nvc)
		{
			// Zero means UTF-8; mainExec resolves it into enc1.
			cp = 0;
			// String.Copy throws when xurl is null.
			url = String.Copy(xurl);
			vars = nvc;
			// Starts empty, so mainExec sends plain form data unless AddFile is called.
			files = new NameValueCollection();
		}

		/// <summary>
		/// this class will try to convert UTF-8 data into this codepage format
		/// which is supposed  to be a variable used on your server. Default value
		/// is UTF-8 (if this is zero).
		/// </summary>
		public int Codepage
		{
			get
			{
				return cp;
			}
			set
			{
				cp = value;
			}
		}

		/// <summary>
		/// Add file(s) to form data collection
		/// </summary>
		/// <param name="key"></param>
		/// <param name="val"></param>
		public void AddFile(string key, string val)
		{
			files.Add(key, val);
		}

		/// <summary>
		/// This internal function will convert Form data into a byte array
		/// ready to be transmitted into POST Stream. It also encodes non-safe
		/// characters as they received from a pocket device in UTF-8 to other
		/// encoding used for at the server
		/// </summary>
		/// <returns></returns>
		private byte[] prepare_query()
		{
			// Strings are converted from UTF-16 to enc1 bytes. Keys are sent as they are, and only
			// values are URL-encoded, e.g. {a="1", b="x y"} gives "a=1&b=x%20y". The first pair
			// has no '&'.
			ArrayList byteList = new ArrayList();
			Encoding enc2 = Encoding.Unicode;
			byte[] bt1, bt2,bt3, bt4;
			string keyPart = null;
			foreach (string kky in vars.Keys)
			{
				if (keyPart == null)
					keyPart = kky + "=";
				else
					keyPart = "&" + kky + "=";
				bt1 = enc2.GetBytes(keyPart);
				bt2 = Encoding.Convert(enc2, enc1, bt1);
				byteList.AddRange(bt2);
				// A key added more than once returns its values joined by commas, and each comma
				// is sent as %2C.
				bt1 = enc2.GetBytes(vars.Get(kky));
				bt2 = Encoding.Convert(enc2, enc1, bt1);
				bt3 = URL_Encode(bt2);
				byteList.AddRange(bt3);
			}
			bt4 = new byte[byteList.Count];
			byteList.CopyTo(bt4);
			return bt4;
		}

		/// <summary>
		/// Simple URL- encoding into the FORM format.
		/// Replaces nonsafe chars in ASCII table with
		/// their hexadecimal %XX representations as the
		/// concern is: while sending from a server side FORM
		/// parser will be able to receive back the original
		/// string.
		/// Notice that its array oriented, rather than pure 
		/// string oriented approach as %QQ codes make sense 
		/// only as ASCII codes.
		/// </summary>
		/// <param name="asciiBytes"></param>
		/// <returns></returns>
		private byte[] URL_Encode(byte[] asciiBytes)
		{
			int n;
			int maxn = asciiBytes.Length;
			ArrayList arrls = new ArrayList();
			byte crb;
			string corec;
			byte[] rc = null;
			for (n=0; n<maxn; n++)
			{
				// Only 0-9, a-z and A-Z pass unchanged. Every other byte becomes %XX, e.g. a space
				// gives %20, and each byte of a multi-byte character is encoded on its own.
				crb = asciiBytes[n];
				// Numbers and upper/lower letters are okay
				if ((crb>=48 && crb<=57) || (crb>=97 && crb<=122) || (crb>=65 && crb<=90))
					arrls.Add(crb);
				else
				{
					// X2 gives exactly two upper-case hex digits, so each escape is three bytes.
					corec = crb.ToString("X2");
					arrls.Add((byte)'%');
					arrls.Add((byte)corec[0]);
					arrls.Add((byte)corec[1]);
				}
			}
			maxn = arrls.Count;
			rc = new byte[maxn];
			arrls.CopyTo(rc);
			return (rc);
		}

		/// <summary>
		/// A simple GET request, only the HTML headers will be transferred.
		/// Used for debugging purposes only
		/// </summary>
		/// <returns></returns>
		private bool get_vars_only()
		{
			// Send this request through the Net (test) to see if this gives an error
			// If any, output a message
			webrq.Timeout = 10000;	// This will result to a timeout of 10 sec. if
									// something goes wrong... (GetRequestStream)...
			try
			{
			webrq.GetRequestStream();
			}
			catch (Exception e1)
			{
				message = "Connection failed: " + e1.Message;
				return false;
			}
			webrq.Timeout = 30000;	// This will result to a timeout of 30 sec. if
									// something goes wrong...
			return true;
		}

		/// <summary>
		/// A procedure to do POST with only variable data.
		/// </summary>
		/// <returns></returns>
		private bool post_vars_only()
		{
			Stream srq = null;
			byte[] bt = prepare_query();

			webrq.Method = "POST";
			webrq.ContentType = "application/x-www-form-urlencoded";
			// Must equal the number of bytes written below.
			webrq.ContentLength = bt.Length;
			// The 10 s limit covers opening the request stream. It is raised to 30 s for reading
			// the response in Execute or ExecuteStr.
			webrq.Timeout = 10000;	// This will result to a timeout of 10 sec. if
									// something goes wrong... (GetRequestStream)...
			try
			{
				srq = webrq.GetRequestStream();
			}
			catch (Exception e1)
			{
				message = "Connection failed: " + e1.Message;
				return false;
			}

			try
			{
				srq.Write(bt, 0, bt.Length);
				srq.Close();
			}
			catch (Exception e2)
			{
				message = "Could not send data: " + e2.Message;
				srq.Close();
				return false;
			}

			webrq.Timeout = 30000;	// This will result to a timeout of 30 sec. if
									// something goes wrong...

			return true;
		}
		/// <summary>
		/// A procedure to do POST with both variable data and a file upload
		/// It uses the multipart/form-data content type
		/// </summary>
		/// <returns></returns>
		private bool post_complex()
		{
			// Different approach here, since we'll need to interleave an actual binary file
			// in the middle of a request, while form data goes first, then each file, with
			// boundary markers between the different form data items and files...
			// And obviously, we need to be pretty definitive about what will be the content
			// length and what will be exactly the content.
			long totalLength = 0;
			StringBuilder sb = new StringBuilder();
			ArrayList streamList = new ArrayList();
			// Built from the current ticks in hex, so each request gets its own boundary.
			string bound = "----------" + DateTime.Now.Ticks.ToString("x");	// A mime boundary that we'll use
			webrq.Method = "POST";
			webrq.ContentType = "multipart/form-data; boundary=" + bound;
			// Formdata prepare...
			if (vars != null)	// If we have variable data, add it...
			{
				foreach (string kk in vars.Keys)
				{
					sb.Append("--"+bound+"\n");
					sb.Append("Content-Disposition: form-data; name=\""+kk+"\"\n\n");
					sb.Append(vars.Get(kk)+"\n");
				}
			}
			string doc = sb.ToString();
			byte[] bt2, bt3, bt1 = enc1.GetBytes(doc);
			// The length is counted from the same bytes that are written later. File headers are
			// built twice, once to measure and once to write, and both copies must stay identical.
			totalLength = bt1.Length;
			sb.Length = 0;

			// Filedata prepare...
			FileStream fsx;
			foreach (string kk in files.Keys)
			{
				string fnn = files.Get(kk);
				try
				{
					fsx = new FileStream(fnn, FileMode.Open, FileAccess.Read);
				}
				catch (Exception e)
				{
					message = e.Message;
					foreach (FileStream vsx in streamList) vsx.Close();
					return false;
				}
				streamList.Add(fsx);
				// Adds the file size; the stream stays open until its content is copied below.
				totalLength += fsx.Length;

				sb.Append("--" + bound + "\n");
				sb.Append("Content-Disposition: form-data; name=\"" + kk + "\"; filename=\"");
				sb.Append(fnn);
				sb.Append("\"\n");
				sb.Append("Content-Type: application/octet-stream\n\n");
				// Stands for the newline written after each file's content, so the measured length
				// matches what is sent.
				sb.Append("\n");
			}
			doc = sb.ToString();
			bt2 = enc1.GetBytes(doc);
			totalLength += bt2.Length;		// Count length of the headers
			bt3 = enc1.GetBytes("--" + bound + "--\n");
			totalLength += bt3.Length;		// Count length of the trailer "--"

			// Must match the bytes written below exactly: part headers, file contents, one newline
			// per file and the closing boundary.
			webrq.ContentLength = totalLength;	// Thats it: compulsory to send total length, in order
												// to avoid unnecessary memory allocation in the case
												// of large MIME data...
			// Write contents into HttpWebRequest! A failure returns false with message set, as in
			// post_vars_only, and closes the files and the request.
			Stream dopt;
			try
			{
				dopt = webrq.GetRequestStream();
			}
			catch (Exception e1)
			{
				message = "Connection failed: " + e1.Message;
				foreach (FileStream vsx in streamList) vsx.Close();
				return false;
			}
			try
			{
			dopt.Write(bt1, 0, bt1.Length);
			// Now write into a stream, from a file (transfer is in 4k blocks, to avoid
			// any "out of memory" in the case of large files to be sent...
			byte[] filebuf = new byte[4096];		// A buffer block for transferring data
			int bc = 0;
			int curr = 0;
			foreach (string kk in files.Keys)
			{
				FileStream vsx = (FileStream)streamList[curr++];
				string fnn = files.Get(kk);
				sb.Length = 0;
				sb.Append("--" + bound + "\n");
				sb.Append("Content-Disposition: form-data; name=\"" + kk + "\"; filename=\"");
				sb.Append(fnn);
				sb.Append("\"\n");
				sb.Append("Content-Type: application/octet-stream\n\n");
				doc = sb.ToString();
				bt1 = enc1.GetBytes(doc);
				dopt.Write(bt1, 0, bt1.Length);
				while ((bc = vsx.Read(filebuf, 0, filebuf.Length)) != 0)
				{
					dopt.Write(filebuf, 0, bc);
				}
				vsx.Close();
				doc = "\n";
				bt1 = enc1.GetBytes(doc);
				dopt.Write(bt1, 0, bt1.Length);
			}
			// Write a trailer coz RFCxxxx requires it!
			dopt.Write(bt3, 0, bt3.Length);
			dopt.Close();	// Now all done with the request data...
			}
			catch (Exception e2)
			{
				message = "Could not send data: " + e2.Message;
				foreach (FileStream vsx in streamList) vsx.Close();
				webrq.Abort();
				return false;
			}

			return true;
		}

		/// <summary>
		/// The routine contains all what is to be done prior sending a
		/// http request.
		/// </summary>
		/// <returns></returns>
		private bool mainExec()
		{
			// Cleared on every call so message only describes this request.
			message = String.Empty;
			Uri wbUri1 = new Uri(url);
			if (cp == 0)
				enc1 = Encoding.UTF8;
			else
			{
				try
				{
					// An unknown codepage ends the call with its error in message.
					enc1 = Encoding.GetEncoding(cp);
				}
				catch (Exception e1)
				{
					message = e1.Message;
					return false;
				}
			}

			try
			{
				webrq = (HttpWebRequest)(WebRequest.Create(wbUri1));
			}
			catch (Exception e1)
			{
				message = e1.Message;
				return false;
			}
			bool result;
			// With no files and no vars, nothing is written and the request is sent as a GET when
			// the response is read. printDocEv passes null vars, so it takes this path.
			if (files.Count == 0)
			{
				if (vars == null)
					return true;
				result = post_vars_only();
			}
			else
			{
				result = post_complex();
			}
			return result;
		}

		/// <summary>
		/// Execute POST form data expecting to have an XML response
		/// in return. After successful execution, a DataSet is returned
		/// containing an object representation of an XML.
		/// </summary>
		/// <returns>System.Data.DataSet</returns>
		public DataSet Execute()
		{
			if (!mainExec())
				return null;

			WebResponse wr = null;
			Stream recvPost = null;
			DataSet vds = null;

			// Actually here we start getting a response...
			try
			{
				wr = webrq.GetResponse();
				recvPost = wr.GetResponseStream();
			}
			catch (Exception e1)
			{
				message = e1.Message;
				return null;
			}

			XmlTextReader xRead;
			try
			{
				xRead = new XmlTextReader(recvPost);
				// With no resolver, the reader does not fetch external resources that the response
				// refers to.
				xRead.XmlResolver = null;
				vds = new DataSet();
				vds.ReadXml(xRead);
			}
			catch (Exception e1)
			{
				message = e1.Message;
				recvPost.Close();
				return null;
			}
			recvPost.Close();
			return vds;
		}

		/// <summary>
		/// Execute POST form data expecting to have an HTML response.
		/// The whole response will be returned as a string.
		/// </summary>
		/// <returns></returns>
		public string ExecuteStr()
		{
			// Returns null with message set when the request could not be prepared or sent.
			if (mainExec() == false)
				return null;

			WebResponse wr = null;
			Stream recvPost = null;
			string strResult;

			// Actually here we start getting a response...
			try
			{
				wr = webrq.GetResponse();
				recvPost = wr.GetResponseStream();
			}
			catch (Exception e1)
			{
				message = e1.Message;
				return null;
			}

			StreamReader sr1;
			try
			{
				// The response is decoded with the request codepage, not with any charset the
				// server declares.
				sr1 = new StreamReader(recvPost,enc1);
				strResult = sr1.ReadToEnd();
				recvPost.Close();
				return strResult;
			}
			catch (Exception e1)
			{
				message = e1.Message;
				recvPost.Close();
				return null;
			}
		}
	}
}
