/*
 * Sends queued QuadaNor messages to an HTTP back end from a background worker. InitialseSender
 * builds the client and the base URI and starts the worker. httpSender_DoWork idles until the MAC
 * address and the API key are set, then picks an endpoint from text markers in each message and
 * retries that message until it is accepted or dropped. The shared UriBuilder's path is rewritten
 * for each message. StopSender unhooks the handlers and requests cancellation.
 */
using FTD2XX_NET;
using SolteNor.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SolteNor
{
	/// <summary>
	/// One background worker that drains the QuadaNor queue and sends each message to the back end.
	/// </summary>
	class Http
	{
		private class Endpoints
		{
			public const string BaseEP = "/api";
			public const string TRANSACTION = "/api/transaction";
			public const string INF = "/api/transaction/inf";
			public const string MVT = "/api/transaction/mvt";
			public const string WEIGHTS = "/api/till/weights";			
			public const string WEIGHT_CHECK = "/api/till/weights/check";
			public const string TILLCHECK = "/api/transaction/KEB";
			public const string CUSTOM_SCRIPT = "/api/till/config";
			public const string TILL_ONLINE = "/api/till/status/";
		}

		/// <summary>
		/// System.Text.Json serializes this with the property names as written, giving a body such
		/// as {"till":"...","data":"...","post_attemptes":"2"}.
		/// </summary>
		private class Content
		{
			public string till { get; set; }
			public string data { get; set; }
			public string post_attemptes { get; set; }
		}

		/// <summary>
		/// Static, so the IsBusy check in InitialseSender sees a worker started through any Http
		/// instance.
		/// </summary>
		private static System.ComponentModel.BackgroundWorker http_sender;
		private HttpClient _http_client;
		private UriBuilder _uri_builder;
		/// <summary>
		/// Sixty seconds is used both as the HttpClient timeout and as the pause after each failed
		/// attempt.
		/// </summary>
		private const int DEFAULT_TIMEOUT = 60;
		private const string DEFAULT_SCHEME = "https";
		private const string DEFAULT_HOST = "drawer-service.example";
		private const int DEFAULT_PORT = 0;
		private const string DEFAULT_LICENCE_KEY = "";
		private const string DEFAULT_XMLDRIVER_VER = "";

		/// <summary>
		/// The running assembly's version, sent in the data-miner-ver header.
		/// </summary>
		private string DEFAULT_DATAMINER_VER = Assembly.GetExecutingAssembly().GetName().Version.ToString();

		private string apikey = "";
		/// <summary>
		/// api_url is used only as a host name. A port of 0 or less keeps the scheme's default
		/// port. The worker starts at once, unless one is already running.
		/// </summary>
		public void InitialseSender(string api_key  = "", string api_url = "", int port = 0, string scheme = DEFAULT_SCHEME)
		{
			try
			{
				apikey = api_key;				
				_http_client = new HttpClient();
				_http_client.Timeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT);

				System.Net.ServicePointManager.SecurityProtocol = 
					System.Net.SecurityProtocolType.Tls 
					| System.Net.SecurityProtocolType.Tls11 
					| System.Net.SecurityProtocolType.Tls12;

				_uri_builder = new UriBuilder();

				// An empty api_url falls back to the built-in host.
				_uri_builder.Host = api_url != "" ? api_url : DEFAULT_HOST;

				if (port > 0) { _uri_builder.Port = port; }

				_uri_builder.Path = Endpoints.BaseEP;

				_uri_builder.Scheme = scheme != null && scheme != "" ? scheme : DEFAULT_SCHEME;

				// A reconnect keeps the running worker, which reads the settings above; a second
				// one would take messages from the same queue and share the path being built.
				if (http_sender != null && http_sender.IsBusy) return;

				http_sender = new System.ComponentModel.BackgroundWorker();
				http_sender.WorkerSupportsCancellation = true;
				http_sender.WorkerReportsProgress = true;
				http_sender.DoWork += new DoWorkEventHandler(httpSender_DoWork);
				http_sender.ProgressChanged += new ProgressChangedEventHandler(httpSender_Progress);
				http_sender.RunWorkerCompleted += new RunWorkerCompletedEventHandler(httpSender_Complete);
				http_sender.RunWorkerAsync();
			}
			catch(Exception e)
			{
				Logging.Error(e.Message);
			}
		}

		/// <summary>
		/// The handlers are removed before CancelAsync, so httpSender_Complete does not log a stop
		/// made here. The worker checks cancellation only in its outer loop, so a message under
		/// retry is first sent or dropped.
		/// </summary>
		public void StopSender()
		{
			try
			{
				if (http_sender != null)
				{					
					http_sender.DoWork -= new DoWorkEventHandler(httpSender_DoWork);
					http_sender.ProgressChanged -= new ProgressChangedEventHandler(httpSender_Progress);
					http_sender.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(httpSender_Complete);
					http_sender.CancelAsync();
				}
			}
			catch(Exception e)
			{
				Logging.Error(e.Message);
			}
		}

		private void httpSender_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// Shared across messages. It rises after each non-success response and returns to
				// 1 after a success, so a third try following two refused posts sends
				// post_attemptes "3". A thrown error leaves it unchanged.
				int post_attempts = 1;

				while (!http_sender.CancellationPending)
				{
					if (http_sender.CancellationPending)
					{
						e.Cancel = true;
						break;
					}

                    // The MAC address serves as the till identity in the body, in the till-number
                    // header and in the online-status path.
                    string till = DeviceConfiguration.MACaddress;					

                    if (till != "" && apikey != "")
					{
						bool message_synced = false;
						string message = MessageQueues.ReadQueueMessage(MessageQueues.QuadaNor);

						if (message != "")
						{
							while (!message_synced)
							{								
								Content c = new Content { till = till, data = message, post_attemptes = post_attempts.ToString() };
								var request = new HttpRequestMessage();
								request.Method = HttpMethod.Post;
								// This first value uses the path left from the previous message;
								// it is set again below once this message's path is chosen.
								request.RequestUri = _uri_builder.Uri;
								request.Content = new StringContent(JsonSerializer.Serialize(c), Encoding.UTF8, "application/json");
								request.Headers.Add("api-key", apikey);
								request.Headers.Add("till-number", till);
								request.Headers.Add("licence-key", DEFAULT_LICENCE_KEY);
								request.Headers.Add("data-miner-ver", DEFAULT_DATAMINER_VER);
								request.Headers.Add("xml-driver-ver", DEFAULT_XMLDRIVER_VER);
								
								// The first matching marker wins, so a message that holds both
								// ":T:M:@:" and ":INF" goes to the transaction endpoint.
								if (message.Contains(":T:M:@:"))
								{
									_uri_builder.Path = Endpoints.TRANSACTION;
								} 
								else if (message.Contains(":INF"))
								{
									_uri_builder.Path = Endpoints.INF;
								}
								else if (message.Contains(":MVT"))
								{
									_uri_builder.Path = Endpoints.MVT;
								}
								else if (message.Contains(":T:A:U"))
								{
									_uri_builder.Path = Endpoints.WEIGHTS;
								}
								else if (message.Contains(":K:E:b:"))
								{
									_uri_builder.Path = Endpoints.TILLCHECK;
								}
								else if (message.Contains("till-online-status"))
								{
									// The second ':'-separated field must be an integer. Till "AA"
									// and value 30 give "/api/till/status/AA/30". A message without
									// an integer there is logged and dropped.
									string[] fields = message.Split(":");
									if (fields.Length < 2 || !int.TryParse(fields[1], out int time_online))
									{
										Logging.Write("Dropping till-online-status message without an integer value");
										break;
									}
                                    _uri_builder.Path = Endpoints.TILL_ONLINE + till + "/" + time_online;
									// This is the only case sent as GET, and the JSON body stays
									// attached to it.
									request.Method = HttpMethod.Get;

                                }
								else
								{
									// A message with no known marker is logged and dropped.
									_uri_builder.Path = "";
									Logging.Write("Dropping message with no known marker");
									break;
								}

								try
								{
									if (_uri_builder.Path != "")
									{
										request.RequestUri = _uri_builder.Uri;
										// Reading Result blocks the worker until a response
										// arrives or the 60-second client timeout throws.
										var res = _http_client.SendAsync(request);

										if (res.Result.IsSuccessStatusCode)
										{
											Logging.Write("Post response 200");
											message_synced = true;
										}
										else if (res.Result.StatusCode == System.Net.HttpStatusCode.Forbidden)
										{
											// A 403 is retried in the same way as any other
											// non-success status.
											Logging.Write("Post response 403");
											message_synced = false;
										}
										else
										{
											Logging.Write("Post response other " + res.Result?.ToString());
											message_synced = false;
										} 

										if (message_synced)
										{
											post_attempts = 1;
											break;
										}
										else
										{
											post_attempts++;
										}
									}
								}
								catch (Exception ex)
								{
									Logging.Error(ex.Message);
									// Network errors and timeouts wait a minute more than a
									// refused post before the same message is tried again.
									System.Threading.Thread.Sleep(1000 * 60);
								}

								// Only failed attempts reach this line, because a success breaks
								// out above. A refused post is therefore retried after 60 seconds,
								// and a thrown error after 120.
								System.Threading.Thread.Sleep(DEFAULT_TIMEOUT * 1000);
							}
						}
						else
						{
							// An empty string means nothing is queued, so the queue is polled
							// again in 3 seconds.
							Thread.Sleep(3000);
						}
					}
					else
					{
						// Only whether the API key is set is logged, never its value.
						Logging.Write("Either mac address or api key are empty strings, mac " + till + " ,api key " + (apikey != "" ? "set" : "empty"));
						Thread.Sleep(3000);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Error(ex.Message);
			}
		}

		private void httpSender_Progress(object sender, ProgressChangedEventArgs e)
		{
			
		}

		private void httpSender_Complete(object sender, RunWorkerCompletedEventArgs e)
		{
			Logging.Error("httpSender_Complete()");
		}
	}
}
