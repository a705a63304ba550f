using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Mail;
using Solveto.Web.Mail;
using Xunit;

public class MailTests : IMessageStoreFactory
{
	class Store : MessageStore
	{
		public List<byte[]> Messages = new List<byte[]>();
		public BitArray Read, Deleted;
		public override int Count { get { return Messages.Count; } }
		public override void WriteMessageTo(int imsg, Stream stm) { stm.Write(Messages[imsg], 0, Messages[imsg].Length); }
		public override void Update(BitArray markReadMsgs, BitArray deleteMsgs) { Read = markReadMsgs; Deleted = deleteMsgs; }
	}

	Store store = new Store();

	public IMessageStore Login(string username, string password)
	{
		return username == "taro" && password == "secret" ? store : null;
	}

	static byte[] Message(string subject, string body)
	{
		var msg = new MailMessage { From = "taro@example.com", To = "hanako@example.com", Subject = subject, Body = body, BodyEncoding = Encoding.UTF8 };
		var ms = new MemoryStream();
		Rfc822MessageWriter.Write(ms, msg, new DateTime(2007, 4, 14, 2, 13, 29));
		return ms.ToArray();
	}

	// The server listens on the first address of this host's name.
	static TcpClient Connect(int port)
	{
		var client = new TcpClient();
		for (int i = 0; !client.Connected; i++)
			try { client.Connect(Dns.Resolve(Dns.GetHostName()).AddressList[0], port); }
			catch (SocketException) { if (i > 50) throw; System.Threading.Thread.Sleep(100); }
		return client;
	}

	[Fact]
	public void Pop3ServerServesTheStore()
	{
		store.Messages.Add(Message("hello", "line one\r\n.leading dot\r\n"));
		store.Messages.Add(Message("second", "two"));
		var server = new Pop3Server(this) { Port = 18110 };
		server.Start();
		TcpClient client = Connect(18110);
		var s = client.GetStream();
		var r = new StreamReader(s, Encoding.ASCII);
		Func<string, string> cmd = c => { var b = Encoding.ASCII.GetBytes(c + "\r\n"); s.Write(b, 0, b.Length); return r.ReadLine(); };
		Func<string> upToDot = () => { var sb = new StringBuilder(); for (string l; (l = r.ReadLine()) != "."; ) sb.Append(l).Append('\n'); return sb.ToString(); };

		var greeting = new byte[4];
		s.Read(greeting, 0, 4);
		Assert.Equal("+OK ", Encoding.ASCII.GetString(greeting));	// no BOM before it
		r.ReadLine();
		Assert.StartsWith("+OK", cmd("USER taro"));
		Assert.StartsWith("-ERR", cmd("PASS wrong"));
		Assert.StartsWith("+OK", cmd("PASS secret"));
		Assert.Equal("+OK 2 " + (store.Messages[0].Length + store.Messages[1].Length), cmd("STAT"));
		Assert.StartsWith("+OK", cmd("LIST"));
		Assert.Equal("1 " + store.Messages[0].Length + "\n2 " + store.Messages[1].Length + "\n", upToDot());
		Assert.StartsWith("+OK", cmd("UIDL"));
		Assert.Equal("1 " + store.GetUidl(0) + "\n2 " + store.GetUidl(1) + "\n", upToDot());
		Assert.StartsWith("+OK", cmd("DELE 2"));
		Assert.StartsWith("+OK", cmd("RSET"));
		Assert.StartsWith("+OK", cmd("RETR 1"));
		string text = upToDot();
		Assert.Contains("Subject: hello\n", text);
		Assert.Contains("\n..leading dot\n", text);	// dot-stuffed
		Assert.StartsWith("+OK", cmd("DELE 1"));
		Assert.StartsWith("-ERR", cmd("RETR 1"));
		Assert.StartsWith("+OK", cmd("QUIT"));
		client.Close();
		for (int i = 0; store.Deleted == null && i < 50; i++) System.Threading.Thread.Sleep(100);
		Assert.Equal(new[] { true, false }, new[] { store.Read[0], store.Read[1] });
		Assert.Equal(new[] { true, false }, new[] { store.Deleted[0], store.Deleted[1] });
		server.Stop();
	}

	[Fact]
	public void Pop3ServerListsAnEmptyMaildrop()
	{
		var server = new Pop3Server(this) { Port = 18111 };
		server.Start();
		TcpClient client = Connect(18111);
		var s = client.GetStream();
		var r = new StreamReader(s, Encoding.ASCII);
		Func<string, string> cmd = c => { var b = Encoding.ASCII.GetBytes(c + "\r\n"); s.Write(b, 0, b.Length); return r.ReadLine(); };
		r.ReadLine();
		cmd("USER taro");
		Assert.StartsWith("+OK", cmd("PASS secret"));
		Assert.StartsWith("+OK", cmd("UIDL"));
		Assert.Equal(".", r.ReadLine());
		Assert.StartsWith("+OK", cmd("QUIT"));
		client.Close();
		server.Stop();
	}

	[Fact]
	public void Rfc822WriterEncodesHeadersAndBody()
	{
		string text = Encoding.UTF8.GetString(Message("日本語の件名", "本文"));
		string subject = text.Split(new[] { "\r\n" }, 0)[3];
		Assert.StartsWith("Subject: =?utf-8?B?", subject);
		Assert.Equal("日本語の件名", Encoding.UTF8.GetString(Convert.FromBase64String(subject.Substring(19, subject.Length - 21))));
		Assert.Contains("Content-Type: text/plain; charset=utf-8\r\n", text);
		Assert.EndsWith("\r\n\r\n本文", text);
		// The Date header it writes reads back.
		Assert.StartsWith("Date: Sat, 14 Apr 2007 02:13:29 GMT\r\n", text);
		Assert.Equal(new DateTime(2007, 4, 14, 2, 13, 29), DateTimeRfc822.Parse(text.Substring(6, 29)).ToUniversalTime());
	}

	[Theory]
	[InlineData("Sat, 14 Apr 2007 02:13:29 +1000", "2007-04-13T16:13:29")]
	[InlineData("Sat, 14 Apr 2007 02:13:29 -10:00", "2007-04-14T12:13:29")]
	[InlineData("Sat, 14 Apr 2007 02:13:29 EST", "2007-04-14T07:13:29")]
	[InlineData("14 Apr 07 02:13:29 PDT", "2007-04-14T09:13:29")]
	[InlineData("Wed, 4 Apr 2007 02:13:29 Z", "2007-04-04T02:13:29")]
	[InlineData("Sat, 14 Apr 2007 02:13 GMT", "2007-04-14T02:13:00")]
	[InlineData(" Sat, 14 Apr 2007 02:13:29 GMT", "2007-04-14T02:13:29")]
	public void DateTimeRfc822ParsesTheFormsItsPatternAccepts(string value, string utc)
	{
		Assert.Equal(DateTime.Parse(utc), DateTimeRfc822.Parse(value).ToUniversalTime());
	}
}
