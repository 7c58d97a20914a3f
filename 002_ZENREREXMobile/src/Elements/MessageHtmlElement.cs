/*
 * Prepares message HTML for display in an HtmlElement. ParseHtml prepends a style block and a
 * viewport header that keep text size, images, divs, spans and tables within the screen width. It
 * then wraps each image tag in a link to its own src. When the client uses SSL with all
 * certificates accepted, it also downloads the images served by MessageAttachmentData and inlines
 * them as base64 data URLs. Finally, every remaining $SERVER$ placeholder is replaced by the
 * client's server address. LoadHtml applies all of this on every load, including the one the
 * constructor makes.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
  public class MessageHtmlElement : HtmlElement
  {
    public MessageHtmlElement(string html)
    {
      LoadHtml(html);
    }

    /// <summary>
    /// All HTML passed here goes through ParseHtml before it reaches the base loader.
    /// </summary>
    public void LoadHtml(string html)
    {
      base.LoadHtml(ParseHtml(html));
    }

    private string ParseHtml(string html)
    {
      // Null yields an empty document, without the style header.
      if (html == null)
        return "";

      // The header is prepended so its rules apply to the whole message body. text-size-adjust
      // 100% keeps WebKit from enlarging text by itself.
      string s = @"<style type='text/css'>
  html { -webkit-text-size-adjust: 100%; }
  blockquote { padding-left: 8px; margin-left: 0px; padding-right: 0px; margin-right: 0px; BORDER-LEFT: #a3a3a3 1px solid }
  body { padding: 0px 0px 0px 0px; }
  img { max-width: 100%; width: auto; height: auto; }
  div { max-width: 100%; width: auto; height: auto; word-wrap: break-word; }
  span { max-width: 100%; width: auto; height: auto; word-wrap: break-word; }
  table { max-width: 100%; width: auto; height: auto; table-layout: fixed; word-wrap: break-word; }
</style>
<head>
  <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=10.0, user-scalable=yes"">
</head>
" + html;

      #region Embrace img tags with a hypertext reference tag if they represent an url

      // The loop copies t into ts piece by piece: first the text before each "<img", then the tag
      // itself, wrapped in an added link when that applies. i marks the first character not yet
      // copied.
      string t = s;
      System.Text.StringBuilder ts = new System.Text.StringBuilder(t.Length);
      int i = 0;
      int imgPos = i < t.Length ? t.IndexOf("<img", i, StringComparison.OrdinalIgnoreCase) : -1;
      // At least one character must follow "<img". A tag with no closing '>' ends the loop, and
      // the rest of the text is copied unchanged below.
      while (imgPos != -1 && t.Length > imgPos + 4)
      {
        int imageEnd = t.IndexOf('>', imgPos + 4);
        if (imageEnd != -1)
        {
          ts.Append(t, i, imgPos - i);
          string imgtext = t.Substring(imgPos, imageEnd - imgPos + 1);

          // img tags sometimes are embraced already by a href tag

          bool imgIsAlreadyEmbracedByHref = false;

          // An image counts as already linked when the first '<' after it starts "</a>". For
          // example, <a href=x><img src=y></a> is left as it is.
          if (t.Length > imageEnd + 1)
          {
            int nextCharPos = t.IndexOf("<", imageEnd + 1);
            if (nextCharPos != -1 && t.IndexOf("</a>", imageEnd + 1, StringComparison.OrdinalIgnoreCase) == nextCharPos)
              imgIsAlreadyEmbracedByHref = true;
          }

          bool includesEndHref = false;
          if (!imgIsAlreadyEmbracedByHref)
          {
            // The match needs a space before "src=". The value after "=" is trimmed before it is
            // parsed.
            int src = imgtext.IndexOf(" src=", StringComparison.OrdinalIgnoreCase);

            if (src != -1)
            {
              string test = imgtext.Substring(src + 5).Trim();
              if (test.Length > 1)
              {

                // Example: <img src="p.png" alt=""> gives test = "p.png" alt="">. The closing
                // quote is at index 6, so the link becomes <a href="p.png">, followed by the tag
                // and </a>.
                if (test.StartsWith("\""))
                {
                  int testEnd = test.IndexOf('"', 1);
                  if (testEnd != -1)
                  {
                    test = test.Substring(1, testEnd - 1);
                    ts.Append("<a href=\"" + test + "\">");
                    includesEndHref = true;
                  }
                }
                else if (test.StartsWith("'"))
                {
                  int testEnd = test.IndexOf('\'', 1);
                  if (testEnd != -1)
                  {
                    test = test.Substring(1, testEnd - 1);
                    ts.Append("<a href=\"" + test + "\">");
                    includesEndHref = true;
                  }
                }
                else
                {
                  // An unquoted value ends at the first space or '>', whichever comes first.
                  // Example: <img src=p.png> gives test = p.png>, where '>' is at index 5, so the
                  // value is "p.png".
                  int testEnd1 = test.IndexOf(' ', 1);
                  int testEnd2 = test.IndexOf('>', 1);
                  if (testEnd1 != -1)
                  {
                    if (testEnd2 != -1 && testEnd2 < testEnd1)
                      testEnd1 = testEnd2;
                  }
                  else
                    testEnd1 = testEnd2;
                  if (testEnd1 != -1)
                  {
                    test = test.Substring(0, testEnd1);
                    ts.Append("<a href=\"" + test + "\">");
                    includesEndHref = true;
                  }
                }
              }
            }
          }

          ts.Append(imgtext);

          if (includesEndHref)
            ts.Append("</a>");

          i = imageEnd + 1;
          imgPos = i < t.Length ? t.IndexOf("<img", i, StringComparison.OrdinalIgnoreCase) : -1;
        }
        else
          break;
      }
      // Copies the text after the last processed tag.
      if (i < t.Length)
        ts.Append(t, i, t.Length - i);

      s = ts.ToString();

      #endregion

      #region Prepare same origin images

      // This step runs only with SSL and all certificates accepted. Each
      // src="$SERVER$/MessageAttachmentData?… value is downloaded synchronously, one request per
      // image, and replaced by a data URL. The match is case-sensitive.
      if (Client.Ssl && Client.SslAcceptAllCertificates)
      {
        // Create the images as data urls

        i = 0;
        imgPos = i < s.Length ? s.IndexOf("src=\"$SERVER$/MessageAttachmentData?", i) : -1;
        if (imgPos != -1)
        {
          ts = new System.Text.StringBuilder();
          while (imgPos != -1)
          {
            // Copies everything up to and including src=", so only the value is replaced.
            ts.Append(s, i, imgPos + 5 - i);

            int imageEnd = s.IndexOf('"', imgPos + 5);
            if (imageEnd != -1)
            {
              // Offset 13 skips src="$SERVER$ (5 plus 8 characters), so the id keeps its leading
              // slash. src="$SERVER$/MessageAttachmentData?id=7" requests Server +
              // "/MessageAttachmentData?id=7".
              string attachmentId = s.Substring(imgPos + 13, imageEnd - imgPos - 13); // src="$SERVER$/MessageAttachmentData?

              using (System.Net.WebClient httpRequest = new System.Net.WebClient())
              {
                string url = Client.Server + attachmentId;

                byte[] bytes = null;
                try
                {
                  // A WebException is swallowed, and bytes stays null.
                  bytes = httpRequest.DownloadData(url);
                }
                catch (System.Net.WebException)
                {
                }

                if (bytes != null)
                {
                  string base64 = Convert.ToBase64String(bytes);

                  ts.Append("data:image/*;base64,");
                  ts.Append(base64);
                }
                else
                  ts.Append(s, imgPos + 5, imageEnd - imgPos - 5);
                ts.Append("\"");
              }

              i = imageEnd + 1;
            }
            else
            {
              ts.Append(s, imgPos, s.Length - imgPos);
              break;
            }

            imgPos = i < s.Length ? s.IndexOf("src=\"$SERVER$/MessageAttachmentData?", i) : -1;
          }
          if (i < s.Length)
            ts.Append(s, i, s.Length - i);

          s = ts.ToString();
        }
      }

      #endregion

      // Every remaining $SERVER$ becomes Client.Server. This covers src values that were not
      // inlined, the links added above, and the whole document when the SSL step was skipped.
      return s.Replace("$SERVER$", Client.Server);
    }
  }
}
