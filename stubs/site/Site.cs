// Stand-in for the site, which is not reachable here: a small HTTP server on 127.0.0.1 that the
// program reaches through its proxy setting (requests arrive in proxy form, with the absolute URL
// in the request line). It renders the five list pages the tour reads from an XML data file, in
// EUC-JP, and answers the login page to a request without the data file's BF_SESSION cookie.
//   usage: mono site.exe PORT DATAFILE
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace SiteStub
{
	public class Site
	{
		private static readonly Encoding EucJp = Encoding.GetEncoding("EUC-JP");
		private const string LoginPage = "<html><head><title>ログイン</title></head><body><form method=\"post\" action=\"login.pl\">"
			+ "<input name=\"email\"><input name=\"password\" type=\"password\"><input type=\"submit\" value=\"ログイン\"></form></body></html>";

		private XmlElement data;
		private TcpListener listener;

		public Site(int port, string dataPath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(dataPath);
			this.data = doc.DocumentElement;
			this.listener = new TcpListener(IPAddress.Loopback, port);
			this.listener.Start();
		}

		public int Port {
			get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
		}

		public static void Main(string[] args)
		{
			Site site = new Site(Int32.Parse(args[0]), args[1]);
			Console.WriteLine("site stand-in on 127.0.0.1:{0}", site.Port);
			site.Run();
		}

		public void Run()
		{
			while (true) {
				using (TcpClient client = this.listener.AcceptTcpClient()) {
					this.Serve(client.GetStream());
				}
			}
		}

		private void Serve(NetworkStream stream)
		{
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
			string session = null;
			for (string line = reader.ReadLine(); !String.IsNullOrEmpty(line); line = reader.ReadLine()) {
				if (line.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase)) {
					foreach (string cookie in line.Substring(7).Split(';')) {
						string[] pair = cookie.Trim().Split(new char[] { '=' }, 2);
						if (pair[0] == "BF_SESSION" && pair.Length == 2) session = pair[1];
					}
				}
			}
			string target = requestLine.Length > 1 ? requestLine[1] : "/";
			string page = new Uri(new Uri("http://mixi.jp/"), target).AbsolutePath.TrimStart('/');

			int status = 200;
			string body = this.data.GetAttribute("session") == session ? this.Render(page) : LoginPage;
			if (body == null) {
				status = 404;
				body = "<html><body>404 Not Found</body></html>";
			}
			Console.WriteLine("{0} {1} {2}", requestLine[0], target, status);

			byte[] bytes = EucJp.GetBytes(body);
			string header = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n"
				+ "Content-Type: text/html; charset=EUC-JP\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
			stream.Write(Encoding.ASCII.GetBytes(header), 0, header.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		//-----------------------------------------------------
		//	Render
		//	一覧ページ (最新の一覧は新しい順)、知らないページは null
		//-----------------------------------------------------
		private string Render(string page)
		{
			ArrayList entries = new ArrayList();
			switch (page) {
				case "new_friend_diary.pl":
					foreach (XmlElement diary in this.data.SelectNodes("friend/diary")) {
						entries.Add(DiaryEntry(diary, diary.GetAttribute("date")));
					}
					break;
				case "new_comment.pl":
					foreach (XmlElement comment in this.data.SelectNodes("comment")) {
						XmlElement diary = (XmlElement)this.data.SelectSingleNode("friend/diary[@id='" + comment.GetAttribute("diary") + "']");
						entries.Add(DiaryEntry(diary, comment.GetAttribute("date")));
					}
					break;
				case "list_friend.pl":
					foreach (XmlElement friend in this.data.SelectNodes("friend")) {
						entries.Add(Entry(null, "show_friend.pl?id=" + friend.GetAttribute("id"), friend.GetAttribute("name")));
					}
					break;
				case "new_bbs.pl":
					foreach (XmlElement topic in this.data.SelectNodes("community/topic")) {
						XmlElement community = (XmlElement)topic.ParentNode;
						entries.Add(Entry(topic.GetAttribute("date"), "view_bbs.pl?id=" + topic.GetAttribute("id") + "&comm_id=" + community.GetAttribute("id"),
							topic.GetAttribute("title") + " (" + community.GetAttribute("name") + ")"));
					}
					break;
				case "list_community.pl":
					foreach (XmlElement community in this.data.SelectNodes("community")) {
						entries.Add(Entry(null, "view_community.pl?id=" + community.GetAttribute("id"), community.GetAttribute("name")));
					}
					break;
				default:
					return null;
			}
			if (page.StartsWith("new_")) {
				entries.Sort();
				entries.Reverse();
			}

			StringBuilder html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=EUC-JP\"></head><body>\n<ul class=\"list\">\n");
			foreach (string entry in entries) {
				html.Append(entry.Substring(entry.IndexOf('\t') + 1)).Append('\n');
			}
			return html.Append("</ul>\n</body></html>\n").ToString();
		}

		private static string DiaryEntry(XmlElement diary, string date)
		{
			XmlElement friend = (XmlElement)diary.ParentNode;
			return Entry(date, "view_diary.pl?id=" + diary.GetAttribute("id") + "&owner_id=" + friend.GetAttribute("id"),
				diary.GetAttribute("title") + " (" + friend.GetAttribute("name") + ")");
		}

		// "sort key<TAB><li>": the key is the date, so Sort puts the oldest first
		private static string Entry(string date, string url, string text)
		{
			string key = date == null ? "" : DateTime.Parse(date, CultureInfo.InvariantCulture).ToString("s");
			return key + "\t<li><a href=\"" + Escape(url) + "\">" + Escape(text) + "</a></li>";
		}

		private static string Escape(string text)
		{
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}
	}
}
