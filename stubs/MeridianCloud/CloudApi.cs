// Stand-in for the Meridian Cloud API, which these machines cannot reach (see README): a small HTTP
// server on 127.0.0.1 that accepts tags and tag links posted as JSON with the expected subscription
// key and a GlobalId, and appends each one, with its path, as a line of JSON to a file.
//   mono MeridianCloud.exe PORT KEY STORE_FILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;

namespace MeridianCloud
{
	public static class CloudApi
	{
		public static void Main(string[] args)
		{
			Start(int.Parse(args[0]), args[1], args[2]);
			Console.WriteLine("Meridian Cloud stand-in listening on http://127.0.0.1:{0}/", args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public static HttpListener Start(int port, string key, string storeFile)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { return; }
					Answer(context, key, storeFile);
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		private static void Answer(HttpListenerContext context, string key, string storeFile)
		{
			var serializer = new JavaScriptSerializer();
			string body;
			using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
			var status = 200;
			if (context.Request.Headers["Ocp-Apim-Subscription-Key"] != key)
			{
				status = 401;
			}
			else
			{
				Dictionary<string, object> item;
				try { item = serializer.Deserialize<Dictionary<string, object>>(body); }
				catch (Exception) { item = null; }
				object id = null;
				if (item == null || !item.TryGetValue("GlobalId", out id) || string.IsNullOrEmpty(id as string))
					status = 400;
				else
					lock (storeFile)
						File.AppendAllText(storeFile, serializer.Serialize(new Dictionary<string, object> { { "path", context.Request.Url.AbsolutePath }, { "item", item } }) + Environment.NewLine);
			}
			context.Response.StatusCode = status;
			context.Response.Close();
		}
	}
}
