/*
 * Builds links to a redirect page and opens URLs in the default handler, reading base addresses
 * from appSettings with built-in fallbacks.
 */
#pragma warning disable 1591

namespace Solveto.Web.Services.Corp {
    using System.Globalization;
    using System.Configuration;

public class Redir
{
    static string RedirUrl
    {
        get {
            string redirUrl = GetConfig("Solveto.Redir.Url", null);
            if (redirUrl == null)
            {
                // Solveto.Url must end with a slash, since the page name is appended directly.
                redirUrl = WebServerUrl + "Redir.aspx";
            }
            return redirUrl;
        }
    }
    public static System.Uri GetRedirUri(string productName,
        string key, string query)
    {
        // Values are appended as given. Product "X", key "K", query "a=1" and UI culture en-US
        // give RedirUrl?p=X/K&a=1&lang=en-US; with no product, only the key follows p=.
        System.Text.StringBuilder sb =
            new System.Text.StringBuilder(RedirUrl);
        sb.Append("?p=");
        if (productName != null)
        {
            sb.Append(productName);
            if (key != null)
            {
                sb.Append("/");
                sb.Append(key);
            }
        }
        else
        {
            sb.Append(key);
        }
        if (query != null && query.Length > 0)
        {
            sb.Append("&");
            sb.Append(query);
        }
        sb.Append("&lang=");
        sb.Append(CultureInfo.CurrentUICulture.Name);
        return new System.Uri(sb.ToString());
    }
    public static void GoToWeb(string url)
    {
        try {
            // Failures to start the handler are swallowed, so the caller gets no sign that nothing
            // opened.
            System.Diagnostics.Process.Start(url);
        }
        catch (System.Exception ) {
        }
    }

    public static string WebServerUrl
    {
        get
        {
            return GetConfig("Solveto.Url", "http://www.vendor.example/");
        }
    }

    public static string GetConfig(string name,
        string defaultValue)
    {
        try {
            // An empty value, like any exception, makes the method return defaultValue.
            string value = System.Configuration.ConfigurationSettings.AppSettings[name];
            if (value == null) {
                // Mono: once a web service client has started System.Web, AppSettings reads the web
                // configuration instead of the program's .config, so read that file itself.
                KeyValueConfigurationElement setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[name];
                value = setting == null ? null : setting.Value;
            }
            if (value != null && value.Length > 0) {
                return value;
            }
        }
        catch (System.Exception) {
        }
        return defaultValue;
    }

}
}
