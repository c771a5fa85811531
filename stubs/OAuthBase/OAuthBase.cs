// Stand-in for the OAuth 1.0 helper class OAuthSina derives from, with only the members
// OAuthSina uses, written from the OAuth 1.0 signing rules (RFC 5849): the signature base string
// of method, normalized URL and sorted parameters, signed with HMAC-SHA1 under
// "consumerSecret&tokenSecret".
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class OAuthBase
{
    protected const string OAuthTokenKey = "oauth_token";
    protected const string OAuthTokenSecretKey = "oauth_token_secret";
    private const string UnreservedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~";

    private readonly Random mRandom = new Random();

    /// <summary>
    /// The verifier (PIN) of the authorized request token; sent as oauth_verifier when set.
    /// </summary>
    public string Verifier { get; set; }

    /// <summary>
    /// Percent-encoding as OAuth requires: every byte but the unreserved characters, in upper
    /// case hex.
    /// </summary>
    public string UrlEncode(string value)
    {
        StringBuilder result = new StringBuilder();
        foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
        {
            char c = (char)b;
            if (UnreservedChars.IndexOf(c) >= 0)
                result.Append(c);
            else
                result.Append('%').Append(b.ToString("X2"));
        }
        return result.ToString();
    }

    public string GenerateTimeStamp()
    {
        return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
    }

    public string GenerateNonce()
    {
        return mRandom.Next(123400, 9999999).ToString();
    }

    /// <summary>
    /// Signs a request. normalizedUrl is the URL without its query; normalizedRequestParameters
    /// holds the query's and the oauth_ parameters, sorted, ready to send.
    /// </summary>
    public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret,
        string httpMethod, string timeStamp, string nonce, out string normalizedUrl, out string normalizedRequestParameters)
    {
        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
        string query = url.Query.TrimStart('?');
        foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int i = pair.IndexOf('=');
            string name = i < 0 ? pair : pair.Substring(0, i);
            if (!name.StartsWith("oauth_"))
                parameters.Add(new KeyValuePair<string, string>(name, i < 0 ? "" : pair.Substring(i + 1)));
        }
        parameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
        parameters.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
        parameters.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
        parameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
        parameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
        if (!string.IsNullOrEmpty(token))
            parameters.Add(new KeyValuePair<string, string>("oauth_token", token));
        if (!string.IsNullOrEmpty(Verifier))
            parameters.Add(new KeyValuePair<string, string>("oauth_verifier", Verifier));
        parameters.Sort((a, b) => a.Key == b.Key ? string.CompareOrdinal(a.Value, b.Value) : string.CompareOrdinal(a.Key, b.Key));

        normalizedUrl = url.Scheme + "://" + url.Host;
        if (!(url.Scheme == "http" && url.Port == 80 || url.Scheme == "https" && url.Port == 443))
            normalizedUrl += ":" + url.Port;
        normalizedUrl += url.AbsolutePath;

        StringBuilder normalized = new StringBuilder();
        foreach (KeyValuePair<string, string> p in parameters)
        {
            if (normalized.Length > 0)
                normalized.Append('&');
            normalized.Append(p.Key).Append('=').Append(p.Value);
        }
        normalizedRequestParameters = normalized.ToString();

        string signatureBase = httpMethod.ToUpperInvariant() + "&" + UrlEncode(normalizedUrl) + "&" + UrlEncode(normalizedRequestParameters);
        using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret ?? ""))))
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
    }
}
