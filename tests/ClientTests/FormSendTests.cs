/*
 * Checks iFormSend against the ERP server process that the "erp" collection shares. Each test
 * builds a request from a URL and name–value pairs, sometimes adds a file, and compares what the
 * server reports it received: raw text from ExecuteStr, or a DataSet read from the server's XML by
 * Execute.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using com.bratanix;
using Xunit;

namespace ClientTests
{
	[Collection("erp")]
	public class FormSendTests : ErpTests
	{
		public FormSendTests(ErpStandIn erp) : base(erp) { }

		/// <summary>
		/// Pairs alternate name and value. Add keeps a repeated name as a second value under the
		/// same key.
		/// </summary>
		private static NameValueCollection Vars(params string[] pairs)
		{
			NameValueCollection vars = new NameValueCollection();
			for (int i = 0; i < pairs.Length; i += 2) vars.Add(pairs[i], pairs[i + 1]);
			return vars;
		}

		private static string[][] Rows(DataSet answer, params string[] columns)
		{
			// ToString turns DBNull into "", so a field the server wrote with no element reads as
			// "".
			return answer.Tables["field"].Rows.Cast<DataRow>()
				.Select(row => columns.Select(c => row[c].ToString()).ToArray()).ToArray();
		}

		[Fact]
		public void ExecuteStrGetsPage()
		{
			// With no variables the server answers with its echo page rather than XML, so the test
			// expects a GET.
			string page = new iFormSend(Root + "orders.php?id=5", null).ExecuteStr();
			Assert.Contains("Page /erp/orders.php?id=5", page);
		}

		[Fact]
		public void ExecuteAndExecuteStrPostVariables()
		{
			string xml = new iFormSend(Root + "save.php", Vars("a", "1", "b", "two")).ExecuteStr();
			Assert.Equal("<fields><field><name>a</name><value>1</value></field><field><name>b</name><value>two</value></field></fields>", xml);
			DataSet answer = new iFormSend(Root + "save.php", Vars("a", "1", "b", "two")).Execute();
			Assert.Equal(new[] { new[] { "a", "1" }, new[] { "b", "two" } }, Rows(answer, "name", "value"));
		}

		[Fact]
		public void ValuesArriveIntactAndRepeatedKeysJoin()
		{
			// Unless escaped, the space, &, =, + and % would split or alter fields in the server's
			// form parse. The two k values are expected back as one field, joined by a comma.
			string odd = "a b&c=d+e%f ž/é";
			DataSet answer = new iFormSend(Root + "save.php", Vars("odd", odd, "k", "1", "k", "2")).Execute();
			Assert.Equal(new[] { new[] { "odd", odd }, new[] { "k", "1,2" } }, Rows(answer, "name", "value"));
		}

		[Fact]
		public void AddFileSendsMultipartWithExactLength()
		{
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
			iFormSend send = new iFormSend(Root + "upload.php", Vars("note", "čaj"));
			send.AddFile("doc", file);
			DataSet answer = send.Execute();
			Assert.True(answer != null, send.message);
			// 4 is the UTF-8 byte count of "čaj", two of them for č. The note part has no
			// filename, so it reads as "". The file holds every byte value, and the test expects
			// all 5000 counted.
			Assert.Equal(new[] { new[] { "note", "", "4" }, new[] { "doc", file, "5000" } },
				Rows(answer, "name", "filename", "bytes"));
		}

		[Fact]
		public void CodepageEncodesForServer()
		{
			// This server decodes form bodies as code page 1250, so "čeština" comes back intact
			// only if the client encodes it that way.
			using (ErpStandIn erp1250 = new ErpStandIn("1250"))
			{
				iFormSend send = new iFormSend(erp1250.Root + "save.php", Vars("word", "čeština"));
				send.Codepage = 1250;
				Assert.Equal(new[] { new[] { "word", "čeština" } }, Rows(send.Execute(), "name", "value"));
			}
		}

		[Fact]
		public void FailuresGiveNullWithMessage()
		{
			// FreePort releases its port before returning it, so nothing listens there and the
			// connection is refused.
			iFormSend refused = new iFormSend("http://127.0.0.1:" + Ui.FreePort() + "/x.php", Vars("a", "1"));
			Assert.Null(refused.Execute());
			Assert.StartsWith("Connection failed: ", refused.message);

			string file = Path.GetTempFileName();
			iFormSend upload = new iFormSend("http://127.0.0.1:" + Ui.FreePort() + "/up.php", Vars("a", "1"));
			upload.AddFile("doc", file);
			Assert.Null(upload.Execute());
			Assert.StartsWith("Connection failed: ", upload.message);
			File.Delete(file);

			iFormSend unknown = new iFormSend(Root + "x.php", Vars("a", "1"));
			unknown.Codepage = 99999;
			Assert.Null(unknown.ExecuteStr());
			Assert.Equal(Assert.ThrowsAny<Exception>(() => Encoding.GetEncoding(99999)).Message, unknown.message);
		}
	}
}
