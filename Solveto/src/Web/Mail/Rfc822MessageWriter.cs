/*
 * Serializes a System.Web.Mail MailMessage to a stream as a raw message. Output is a Date header,
 * the address and Subject headers, MIME content headers when there is a body, a blank line, then
 * the body bytes. Headers collect in a StringBuilder and FlushHeaders writes them in one go, using
 * the header encoding derived from the body encoding. Non-ASCII header values become Base64
 * encoded-words.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Mail;
namespace Solveto.Web.Mail
{
    public class Rfc822MessageWriter
    {
        private Stream Stream;
        private Encoding HeaderEncoding;
        private Encoding BodyEncoding;
        private StringBuilder Headers;
        private Rfc822MessageWriter(Stream stm)
        {
            this.Stream = stm;
        }
        public static void Write(Stream stm, MailMessage msg)
        {
            // The RFC1123 pattern prints a fixed GMT suffix without converting, so callers passing
            // their own date should pass UTC.
            Write(stm, msg, DateTime.UtcNow);
        }
        public static void Write(Stream stm, MailMessage msg,
            DateTime date)
        {
            Rfc822MessageWriter writer = new Rfc822MessageWriter(stm);
            // Date goes first; it is ASCII, so it can be encoded before Write sets the encodings.
            writer.WriteHeader(date);
            writer.Write(msg);
        }
        private void Write(MailMessage msg)
        {
            // Must run before any non-ASCII header is encoded and before FlushHeaders, both of
            // which use HeaderEncoding.
            this.Encoding = msg.BodyEncoding;
            WriteHeaders(msg);
            FlushHeaders();
            if (msg.Body != null)
            {
                byte[] buff = BodyEncoding.GetBytes(msg.Body);
                this.Stream.Write(buff, 0, buff.Length);
            }
        }
        private Encoding Encoding
        {
            set
            {
                // A null body encoding falls back to Encoding.Default; header and body encodings
                // are looked up by the names it gives for each use.
                Encoding e = (value != null) ?
                    value : Encoding.Default;
                HeaderEncoding = Encoding.GetEncoding(
                    e.HeaderName);
                BodyEncoding = Encoding.GetEncoding(
                    e.BodyName);
            }
        }
        private void WriteHeader(DateTime date)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            WriteHeader("Date", date.ToString(
                invariant.DateTimeFormat.RFC1123Pattern, invariant));
        }
        private void WriteHeaders(MailMessage msg)
        {
            WriteHeader("From", msg.From);
            WriteHeader("To", msg.To);
            WriteHeader("Cc", msg.Cc);
            WriteHeader("Bcc", msg.Bcc);
            WriteHeader("Subject", msg.Subject);
            if (msg.Body != null)
            {
                // Content headers are written only when there is a body.
                Headers.Append("MIME-Version: 1.0\r\n");
                Headers.Append("Content-Type: ");
                Headers.Append((msg.BodyFormat == MailFormat.Html) ?
                    "text/html" : "text/plain");
                if (BodyEncoding != null)
                {
                    Headers.Append("; charset=");
                    Headers.Append(BodyEncoding.BodyName);
                }
                Headers.Append("\r\n");
                Headers.Append("Content-Transfer-Encoding: 8bit;\r\n");
            }
        }
        private void WriteHeader(string fieldName, string value)
        {
            // Null fields are skipped; an empty string still produces the header with no value.
            if (value == null)
            {
                return;
            }
            if (Headers == null)
            {
                Headers = new StringBuilder();
            }
            Headers.Append(fieldName);
            Headers.Append(": ");
            Headers.Append(EncodeMimeHeader(value));
            Headers.Append("\r\n");
        }
        private string EncodeMimeHeader(string value)
        {
            if (value == null)
            {
                return null;
            }
            if (IsAsciiPrintable(value))
            {
                return value;
            }
            try
            {
                return EncodeMimeHeader(value, HeaderEncoding);
            }
            catch (NotSupportedException)
            {
                // If the header encoding raises NotSupportedException, the value is encoded as
                // UTF-8 instead.
                return EncodeMimeHeader(value, Encoding.UTF8);
            }
        }
        private static string EncodeMimeHeader(string value,
            Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(value);
            // Builds a B encoded-word: "Ä" in UTF-8 is C3 84, Base64 w4Q=, giving
            // =?utf-8?B?w4Q=?=.
            return string.Concat(
                "=?", encoding.HeaderName, "?B?",
                Convert.ToBase64String(bytes),
                "?=");
        }
        private static bool IsAsciiPrintable(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Tab, CR, LF and any non-ASCII character count as unprintable, so such a value is
                // encoded rather than written raw.
                if (c < 32 || c > 126)
                {
                    return false;
                }
            }
            return true;
        }
        private void FlushHeaders()
        {
            if (Headers == null)
            {
                return;
            }
            // The empty line ends the header block; Headers is cleared so a later flush writes
            // nothing.
            Headers.Append("\r\n");
            byte[] buffer = HeaderEncoding.GetBytes(Headers.ToString());
            Stream.Write(buffer, 0, buffer.Length);
            Headers = null;
        }
    }
}
