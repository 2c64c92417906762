/*
 * Opens a link only when it parses as an absolute http or https URI, and logs a warning otherwise.
 */
using UnityEngine;

namespace utils
{
    public class URLOpener : MonoBehaviour
    {
        public void OpenURL(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Debug.LogWarning("URL is empty.");
                return;
            }

            // Relative paths and other schemes, such as file, are rejected here.
            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri parsedUri)
                || (parsedUri.Scheme != System.Uri.UriSchemeHttp && parsedUri.Scheme != System.Uri.UriSchemeHttps))
            {
                Debug.LogWarning($"Legal link URL is invalid: {url}");
                return;
            }

            Application.OpenURL(url);
        }
    }
}
