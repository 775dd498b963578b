/*
 * Wraps a request URL string. DealCnHost rewrites a host with non-ASCII characters into its ASCII
 * form in place. GetNewUrl resolves a redirect target against the current URL, and ToString
 * returns the possibly rewritten text.
 */
using System;
using System.Globalization;

namespace PriroTia
{
    //请求的url
    public class MyUri
    {
        string url;

        public MyUri(string url)
        {
            this.url = url;
        }

        //处理域名中的中文部分
        public void DealCnHost()
        {
            int start = url.IndexOf("://") + 3;
            int end = url.IndexOfAny(new char[] { '/', ':', '?', '#' }, start);
            if (end < 0)
            {
                end = url.Length;
            }
            string host = url.Substring(start, end - start);
            foreach (char c in host)
            {
                if (c > 127)
                {
                    url = url.Substring(0, start) + new IdnMapping().GetAscii(host) + url.Substring(end);
                    break;
                }
            }
        }

        //跳转地址（相对或绝对）的完整url
        public string GetNewUrl(string location)
        {
            return new Uri(new Uri(url), location).AbsoluteUri;
        }

        public override string ToString()
        {
            return url;
        }
    }
}
