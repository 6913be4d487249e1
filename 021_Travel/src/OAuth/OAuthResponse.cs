using System;
using System.Collections.Generic;

namespace OAuth
{
    public class OAuthResponse
    {
        protected Dictionary<string, string> _params;

        private string _alltext;

        public string AllText
        {
            get { return _alltext; }
            set { _alltext = value; }
        }

        public string this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException rather than returning null. Callers
                // rely on their catch blocks to handle it.
                return _params[key];
            }
        }


        internal OAuthResponse(string alltext)
        {
            AllText = alltext;

            _params = new Dictionary<string, string>();

            // A repeated key makes Add throw ArgumentException. An empty reply yields one entry
            // with an empty key. Values are URL-decoded before they are stored.
            foreach (string q in alltext.Split(new[] { '&' }))
            {
                var p = q.Split(new[] { '=' });
                // A pair with no '=' is stored with an empty value. With "a=b=c" only "b" is kept,
                // because parts after the second '=' are dropped.
                if (p.Length == 1)
                    _params.Add(p[0], "");
                else
                    _params.Add(p[0], Uri.UnescapeDataString(p[1]));
            }
        }
    }
}
