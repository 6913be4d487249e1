/*
演示连接taxfree的http协议.
*/

using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using OAuth;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Travel
{
    public class TaxFree
	{
        //end point urls
        private static readonly string request_token_url = "/api/v1.0/oauth1/request_token";
        private static readonly string access_token_url = "/api/v1.0/oauth1/access_token";
        private static readonly string auth_url = "/api/v1.0/oauth1/authorize";
        private static readonly string create_check_url = "/api/v1.0/create";
        private static readonly string recover_check_url = "/api/v1.0/recover";
        private static readonly string resource_check_url = "/api/v1.0/resources";
        private static readonly string create_advance_url = "/api/v1.0/create-advance";
        private static readonly string card_holder_url = "/api/v1.0/card-holder";
        //---------------

        private string base_url = "http://test.refund-gateway.example";
        /// <summary>
        /// Both consumer values are replaced by the three-argument constructor or by TaxFreeArgs;
        /// if either is null or empty, every network method returns false or null before building a
        /// request.
        /// </summary>
        private string consumer_key = "YOUR_CONSUMER_KEY";
        private string consumer_secret = "YOUR_CONSUMER_SECRET";

        /// <summary>
        /// Holds the request token after get_request_token and is then overwritten with the access
        /// token by get_access_token; every resource call signs with whatever pair is stored here
        /// at that moment.
        /// </summary>
        private string resource_owner_key;
        private string resource_owner_secret;
        /// <summary>
        /// Set only by get_authorization and read only by get_access_token; it is not cleared after
        /// use.
        /// </summary>
        private string resource_verifier;
		//当前错误信息集合.
		public List<Exception> exceptions{ get; protected set; }

		//可选的构造函数,当为null时,意味这采用标准的构造函数,然后调用TaxFreeArgs初始化函数进行参数化工作.
		public TaxFree(){
			//初始化异常列表.
			exceptions = new List<Exception>();
		}

		/// <summary>
		/// Assigns a new list instead of clearing the old one, so any caller still holding the
		/// previous exceptions reference keeps the old errors.
		/// </summary>
		public void TaxFreeDefault(){
			exceptions = new List<Exception>();
		}

		//生产环境下,要修改参数列表.
		public TaxFree(string base_url,string consumer_key,string consumer_secret):this(){
			// The chained this() call runs first, so exceptions is already created when these
			// fields are assigned.
			this.base_url = base_url;
			this.consumer_key = consumer_key;
			this.consumer_secret = consumer_secret;
		}

		//生产环境下,要修改参数列表.
		public void TaxFreeArgs(string base_url,string consumer_key,string consumer_secret){
			// Changes only the consumer credentials; resource_owner_key, resource_owner_secret and
			// resource_verifier keep their values, so tokens negotiated earlier stay in use until
			// authNegotiation runs again.
			this.base_url = base_url;
			this.consumer_key = consumer_key;
			this.consumer_secret = consumer_secret;
		}



		/// <summary>
		/// Runs the three legs in the only order that works, since each leg reads fields written by
		/// the one before. Returns true only when all three succeed.
		/// </summary>
		public bool authNegotiation()
		{
			//demonstrates the entire flow of three-legged authentication.
			bool success = get_request_token ();
			// The if guards give short-circuit behaviour: a step runs only when every earlier step
			// returned true. The &= adds nothing beyond that.
			if (success) success &= get_authorization ();
			if (success) success &= get_access_token ();
			return success;
		}

        /// <summary>
        /// Returns false on failure; network and parsing errors are appended to exceptions, while
        /// missing credentials are not recorded.
        /// </summary>
        public bool get_request_token()
        {
			//DESC:    * obtains an OAuth REQUEST TOKEN. This function MUST be called at
			//           the outset of any http session involving the target service.
			
			//         * sets this->resource_owner_key and resource_owner_secret
			//
			//           >> resource_owner_key    -> this->resource_owner_key
			//           >> resource_owner_secret -> this->resource_owner_secret

			if(string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret))
			{
				// This early exit adds nothing to exceptions, so a caller sees false with an
				// unchanged error list.
				return false;
			}
			
			// The two-argument form carries only the consumer pair, because no resource-owner
			// token exists yet.
			TaxFreeOAuth to = new TaxFreeOAuth(consumer_key,consumer_secret);
			try{
				string full_address = base_url + request_token_url;
                OAuthResponse r = to.AcquireToken(full_address);

				//立即保存获得的key和secret.
				resource_owner_key = r["oauth_token"];
				// If this lookup throws after the line above succeeded, resource_owner_key already
				// holds the new token while resource_owner_secret keeps its old value.
				resource_owner_secret = r["oauth_token_secret"];
			}catch(Exception e){
				exceptions.Add(e);
				return false;
			}
			return true;
        }
		
		//如果是从Request Token获得的,此方法可用于模拟浏览器的行为.
		public bool get_authorization(){
			//DESC:    * runs the entire API authentication process. we skip the step of
			//           making a request of the user to visit the authentication url routed
			//           through the user's browser, and assume that the user is totally
			//           aware of that step.  once the user has successfully gone through
			//           the online authentication, get_authorization() can then contact the
			//           authorization url on behalf of the user and authorize the original
			//           REQUEST TOKEN obtained via get_request_token() in the current process.
			
			//         * assumes that this->resource_owner_key has already been set in the
			//           current process, and sets an internal variable representing the
			//           verifier, which will be consumed by the call to get_access_token().
			
			//CAUTION: * the values obtained by this function are intermediate, and will NOT
			//           suffice to complete a connection with the server.  we still MUST
			//           call get_access_token() afterwards to remain fully authenticated.

			if(string.IsNullOrEmpty(resource_owner_key))
			{
				// get_request_token must have stored a key first; like the other guards, this
				// returns without recording an exception.
				return false;
			}


			string full_address = base_url + auth_url;
            // The token is form-encoded into the body and sent with the form content type. Unlike
            // the resource calls, no TaxFreeOAuth instance is passed to BuildWebRequest.
            string postdata = "oauth_token=" + OAuth.Manager.UrlEncode(resource_owner_key);
			try{
                HttpWebRequest web_request = TaxFreeOAuth.BuildWebRequest(full_address, postdata, "application/x-www-form-urlencoded");
				using(HttpWebResponse web_response = (HttpWebResponse)web_request.GetResponse())
				{
					// Error statuses usually surface as a WebException from GetResponse and reach
					// the catch below; this check handles other non-200 codes, which return false
					// without being recorded.
					if(web_response.StatusCode == HttpStatusCode.OK)
					{
						using(StreamReader reader = new StreamReader(web_response.GetResponseStream()))
						{
							string alltext = reader.ReadToEnd();
                            // The body is parsed as an ampersand-separated key=value list. A
                            // duplicate key makes the constructor throw, and a missing
                            // oauth_verifier makes the indexer throw; both are caught below.
                            OAuthResponse r = new OAuthResponse(alltext);

							//立即保存获得的OAUTH验证token.
							resource_verifier = r["oauth_verifier"];
						}
					}
					else
					{
						return false;
					}
				}
			}catch(Exception ex){
				exceptions.Add(ex);
				return false;
			}
			return true;
		}


		//此方法必须跟随 get_request_token and get_authorization.
        public bool get_access_token()
        {
			//DESC:    * swaps an AUTHORIZATION REQUEST token for a valid ACCESS TOKEN.

			//         * assumes that this->consumer_key and consumer_secret are set, and
			//           that this->resource_owner_key and resource_owner_secret have
			//           already been retrieved via get_request_token() and that
			//           this->resource_verifier has been modified by get_authorization().

			//         * sets resource_owner_key    -> this->resource_owner_key
			//                resource_owner_secret -> this->resource_owner_secret
			
			//在这个过程中,一些token将逐渐被替换.

			if(string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret) || string.IsNullOrEmpty(resource_owner_key) || string.IsNullOrEmpty(resource_owner_secret) || string.IsNullOrEmpty(resource_verifier) ){
				return false;
			}
			// Signs with the request-token pair from get_request_token, which must not have been
			// replaced yet.
			TaxFreeOAuth to = new TaxFreeOAuth(consumer_key,consumer_secret,resource_owner_key,resource_owner_secret);
			try{
				string full_address = base_url + access_token_url;
                // Sends the verifier from get_authorization and expects a form-encoded reply
                // containing the new token pair.
                OAuthResponse r = to.RenewToken(full_address,resource_verifier);
				//理所当然的,我们得到替换过后的两个值.
				resource_owner_key = r["oauth_token"];
				resource_owner_secret = r["oauth_token_secret"];
			}catch(Exception e){
                exceptions.Add(e);
                return false;
			}
			return true;
		}

		//由此而后的一切通信工作都是维持在OAuth框架下,所以这些方法都依赖自获取ACCESS TOKEN , ACCESS TOKEN SECRET.
		public CheckResponse createCheck(CheckRequest check_request)
        {
            // The verifier is not checked here, so this call also proceeds when only
            // get_request_token has run, and the request is then signed with the request token.
            if (string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret) || string.IsNullOrEmpty(resource_owner_key) || string.IsNullOrEmpty(resource_owner_secret))
            {
                return null;
            }
			// One serializer instance encodes the request body and decodes the reply.
			JavaScriptSerializer jsondoc = new JavaScriptSerializer();

			// A new signer is built on every call from the current field values, so tokens
			// refreshed by get_access_token take effect on the next call.
			TaxFreeOAuth resource_key = new TaxFreeOAuth(consumer_key,consumer_secret,resource_owner_key,resource_owner_secret);
			string full_address = base_url + create_check_url;

			// The whole CheckRequest is encoded as JSON; members left null are written as JSON
			// nulls.
			string postdata = jsondoc.Serialize(check_request);
			try{
                HttpWebRequest web_request = TaxFreeOAuth.BuildWebRequest(full_address, postdata, "application/json", resource_key);
				using(HttpWebResponse web_resposne = (HttpWebResponse)web_request.GetResponse())
				{
					// Non-200 success or redirect codes return null without being recorded; error
					// codes go through the WebException path into exceptions instead.
					if(web_resposne.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}
					using(StreamReader reader=new StreamReader(web_resposne.GetResponseStream()))
					{
					    string alltext = reader.ReadToEnd();
                        // The JSON reply is mapped onto CheckResponse by member name.
                        CheckResponse reply_check_process = jsondoc.Deserialize(alltext, typeof(CheckResponse)) as CheckResponse;
						return reply_check_process;
					}
				}
			}catch(Exception e){
				exceptions.Add(e);
				return null;
			}
		}

		/// <summary>
		/// Copies each argument into a CheckRequest and delegates to the object overload, so
		/// guards, signing and error handling are shared with it.
		/// </summary>
		public CheckResponse createCheck( string invoice_number,
			string tourist_passport_country,
			string tourist_nif,
			string tourist_birthdate,
			string tourist_name,
			string tourist_city,
			string tourist_country,
			string tourist_email,
			string tourist_passport,
			string tourist_phone,
			string tourist_street,
			string hash,
			CheckLines[] check_lines){
			//实现流处理式的增长风格.
			CheckRequest check_request = new CheckRequest();
			check_request.invoice_number = invoice_number;
			check_request.tourist_passport_country = tourist_passport_country;
			check_request.tourist_nif = tourist_nif;
			check_request.tourist_birthdate = tourist_birthdate;
			check_request.tourist_name = tourist_name;
			check_request.tourist_city = tourist_city;
			check_request.tourist_country = tourist_country;
			check_request.tourist_email = tourist_email;
			check_request.tourist_passport = tourist_passport;
			check_request.tourist_phone = tourist_phone;
			check_request.tourist_street = tourist_street;
			check_request.hash = hash;
			check_request.check_lines = check_lines;
			return createCheck (check_request);
		}

		/// <summary>
		/// Follows the same guard, sign, post and parse sequence as createCheck, but targets the
		/// create-advance endpoint and decodes the reply as CheckResponseIncomplete.
		/// </summary>
		public CheckResponseIncomplete createCheckAdvance(CheckRequest check_request)
		{
            if (string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret) || string.IsNullOrEmpty(resource_owner_key) || string.IsNullOrEmpty(resource_owner_secret))
            {
                return null;
            }
			JavaScriptSerializer jsondoc = new JavaScriptSerializer();

			TaxFreeOAuth resource_key = new TaxFreeOAuth(consumer_key,consumer_secret,resource_owner_key,resource_owner_secret);
			string full_address = base_url + create_advance_url;

			string postdata = jsondoc.Serialize(check_request);
			try{
                HttpWebRequest web_request = TaxFreeOAuth.BuildWebRequest(full_address, postdata, "application/json", resource_key);
				using(HttpWebResponse web_resposne = (HttpWebResponse)web_request.GetResponse())
				{
					if(web_resposne.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}
					using(StreamReader reader=new StreamReader(web_resposne.GetResponseStream()))
					{
					    string alltext = reader.ReadToEnd();
                        CheckResponseIncomplete reply_check_advance = jsondoc.Deserialize(alltext, typeof(CheckResponseIncomplete)) as CheckResponseIncomplete;
						return reply_check_advance;
					}
				}
			}catch(Exception e){
				exceptions.Add(e);
				return null;
			}
		}

		/// <summary>
		/// Copies the arguments into a CheckRequest and forwards it to the object overload, in the
		/// same way as the createCheck overload.
		/// </summary>
		public CheckResponseIncomplete createCheckAdvance(string invoice_number,
			string tourist_passport_country,
			string tourist_nif,
			string tourist_birthdate,
			string tourist_name,
			string tourist_city,
			string tourist_country,
			string tourist_email,
			string tourist_passport,
			string tourist_phone,
			string tourist_street,
			string hash,
			CheckLines[] check_lines){
			//实现流处理式的增长风格.
			CheckRequest check_request = new CheckRequest();
			check_request.invoice_number = invoice_number;
			check_request.tourist_passport_country = tourist_passport_country;
			check_request.tourist_nif = tourist_nif;
			check_request.tourist_birthdate = tourist_birthdate;
			check_request.tourist_name = tourist_name;
            check_request.tourist_city = tourist_city;
			check_request.tourist_country = tourist_country;
			check_request.tourist_email = tourist_email;
			check_request.tourist_passport = tourist_passport;
			check_request.tourist_phone = tourist_phone;
			check_request.tourist_street = tourist_street;
			check_request.hash = hash;
			check_request.check_lines = check_lines;
			return createCheckAdvance (check_request);
		}

		//接续前面的一部分,由card_holder(amex,master)完成签名支付工作.
		public string createAdvanceCardHolder(CardHolderRequest card_holder)
		{
			// Same credential guard as the other resource calls; a null return can mean missing
			// tokens, a non-200 status or a recorded exception.
			if(string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret) || string.IsNullOrEmpty(resource_owner_key) || string.IsNullOrEmpty(resource_owner_secret))
            {
                return null;
            }
			JavaScriptSerializer jsondoc = new JavaScriptSerializer();
			
			TaxFreeOAuth resource_key = new TaxFreeOAuth(consumer_key,consumer_secret,resource_owner_key,resource_owner_secret);
			string full_address = base_url + card_holder_url;
			
			string postdata = jsondoc.Serialize(card_holder);
			try{
                HttpWebRequest web_request = TaxFreeOAuth.BuildWebRequest(full_address, postdata, "application/json", resource_key);
				using(HttpWebResponse web_resposne = (HttpWebResponse)web_request.GetResponse())
				{
					if(web_resposne.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}
					using(StreamReader reader=new StreamReader(web_resposne.GetResponseStream()))
					{
					    string alltext = reader.ReadToEnd();
                        CardHolderResponse card_holder_response = jsondoc.Deserialize(alltext, typeof(CardHolderResponse)) as CardHolderResponse;

						// Only the url member of the decoded reply is returned to the caller. If
						// deserialization yields null, reading it throws, and the catch records
						// the error and returns null.
						return card_holder_response.url;
					}
				}
			}catch(Exception e){
				exceptions.Add(e);
				return null;
			}
		}

		//参数形式的请求方法.
		public string createAdvanceCardHolder(string code_ean128,
			string tourist_name,
			string tourist_country,
			string tourist_passport,bool print)
        {
			// Fills a CardHolderRequest from the arguments, including the print flag, and forwards
			// it to the object overload.
			CardHolderRequest card_holder = new CardHolderRequest();
			card_holder.code_ean128 = code_ean128;
			card_holder.tourist_name = tourist_name;
			card_holder.tourist_country = tourist_country;
			card_holder.tourist_passport = tourist_passport;
			card_holder.print = print;
			return createAdvanceCardHolder (card_holder);
        }

		//找回支票.
		public CheckResponse recoverCheck(string code_ean128)
        {
            if (string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret) || string.IsNullOrEmpty(resource_owner_key) || string.IsNullOrEmpty(resource_owner_secret))
            {
                return null;
            }

			JavaScriptSerializer jsondoc = new JavaScriptSerializer();

			TaxFreeOAuth resource_key = new TaxFreeOAuth(consumer_key,consumer_secret,resource_owner_key,resource_owner_secret);
			
			// The code is wrapped in a TaxItem before serialization, so the posted JSON has that
			// type's shape rather than being a bare string.
			TaxItem<string> card_holder = new TaxItem<string>(code_ean128);

			string full_address = base_url + recover_check_url;
			
			string postdata = jsondoc.Serialize(card_holder);
			try{
                HttpWebRequest web_request = TaxFreeOAuth.BuildWebRequest(full_address, postdata, "application/json", resource_key);
				using(HttpWebResponse web_resposne = (HttpWebResponse)web_request.GetResponse())
				{
					if(web_resposne.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}
					using(StreamReader reader=new StreamReader(web_resposne.GetResponseStream()))
					{
					    string alltext = reader.ReadToEnd();
					
                        //处理找回来的支票结果.      
                        CheckResponse check_response = jsondoc.Deserialize(alltext, typeof(CheckResponse)) as CheckResponse;
					
                        // The recovered check is decoded with the same CheckResponse type that
                        // createCheck returns.
                        return check_response;
					}
				}
			}catch(Exception e){
				exceptions.Add(e);
				return null;
			}
		}


		//从服务器上取得文件.-键为ticket组成部分-
		//如果取得资源的话，返回值为资源数据，否则为NULL.
		public byte[] fetchCheckResource(string key)
		{
            if (string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret) || string.IsNullOrEmpty(resource_owner_key) || string.IsNullOrEmpty(resource_owner_secret))
                return null;

			JavaScriptSerializer jsondoc = new JavaScriptSerializer();
			TaxFreeOAuth resource_key = new TaxFreeOAuth(consumer_key,consumer_secret,resource_owner_key,resource_owner_secret);
			
			// The key is wrapped in a ResourceKeyItem before serialization, so the posted JSON has
			// that type's shape.
			ResourceKeyItem<string> resource_item = new ResourceKeyItem<string>(key);
			
			string full_address = base_url + resource_check_url;
			
			string postdata = jsondoc.Serialize(resource_item);
			try{
                HttpWebRequest web_request = TaxFreeOAuth.BuildWebRequest(full_address, postdata, "application/json", resource_key);
				using(HttpWebResponse web_resposne = (HttpWebResponse)web_request.GetResponse())
				{
					// A declared length of zero returns null, so an empty resource and a failed
					// fetch look the same to the caller.
					if(web_resposne.StatusCode != HttpStatusCode.OK || web_resposne.ContentLength == 0)
					{
						return null;
					}

					Stream input_stream = web_resposne.GetResponseStream();
					// A negative ContentLength means the length was not declared, for example with
					// chunked transfer. The body is therefore copied into a MemoryStream first,
					// which gives it a known Length.
					if(web_resposne.ContentLength < 0)
					{
						MemoryStream baseStream = new MemoryStream();
						input_stream.CopyTo (baseStream);
						input_stream.Close ();
						input_stream = baseStream;
						// Rewinds the buffer, because CopyTo left its position at the end and the
						// read loop below would otherwise get zero bytes.
						input_stream.Seek(0,SeekOrigin.Begin);
					}
					int numberReaded = 0; //整体已经读取的.
                    // A buffered stream is seekable, so its Length is used; otherwise the declared
                    // ContentLength sizes the array. For example, with ContentLength 1000 and
                    // reads returning 400 and then 600, the offset goes 0 to 400 to 1000 and the
                    // remaining count goes 1000 to 600 to 0.
                    int check_point = (int)(input_stream.CanSeek ? input_stream.Length : web_resposne.ContentLength);
					byte[] resource = new byte[check_point];
                    while (check_point > 0)
                    {
                        int number_read = input_stream.Read(resource, numberReaded, check_point);
                        // A zero-byte read means the stream has ended, so the loop stops even if
                        // fewer bytes arrived than expected.
                        if (number_read == 0)
                        {
                            break;
                        }
                        numberReaded += number_read;
                        check_point -= number_read;
                    }
                    // The stream is closed here explicitly, because it is not wrapped in a using
                    // block and the using on the response covers only the response object.
                    input_stream.Close();
                    return resource;
				}
			}catch(Exception e){
				exceptions.Add(e);
				return null;
			}
		}
    }
}
