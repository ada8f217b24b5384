/*
 * Holds every byte written to the response in memory and sends it on only at Flush, inserting the
 * expired-evaluation banner just after the first body tag found. Each flush looks for the tag only
 * in the bytes written since the previous flush. Once the banner has gone out the search stops, so
 * it appears at most once per filter. Close flushes before closing the wrapped stream, and
 * reading, seeking and resizing are refused.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Fusion.EncryptedUserProfile.Components.Licensing
{
    /// <summary>
    /// Response filter that writes the evaluation-expired banner right after the page's body tag
    /// </summary>
    public class EvaluationFilterInfo : Stream
    {
        private const string _c_Banner = "<div id=\"FusionEUP_EvaluationBanner\" style=\"background:#c00;color:#fff;padding:10px;text-align:center;font-weight:bold\">The evaluation of the Encrypted User Profile module has expired. Please register a license.</div>";
        private readonly Stream _sink;
        private readonly MemoryStream _buffer = new MemoryStream();
        private bool _bannerWritten;

        public EvaluationFilterInfo(Stream sink)
        {
            _sink = sink;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _buffer.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            byte[] output = _buffer.ToArray();
            _buffer.SetLength(0);
            // Latin-1 keeps one character a byte, so the match index is the byte offset
            Match body = _bannerWritten ? Match.Empty : Regex.Match(Encoding.GetEncoding("ISO-8859-1").GetString(output), "<body[^>]*>", RegexOptions.IgnoreCase);
            // Example: for "<html><body class=x>Hi" the tag starts at 6 and is 14 long, so at is
            // 20. Those 20 bytes go out, then the banner, then "Hi". With no match, at is the full
            // length and the last send writes nothing.
            int at = body.Success ? body.Index + body.Length : output.Length;
            send(output, 0, at);
            if (body.Success)
            {
                byte[] banner = Encoding.UTF8.GetBytes(_c_Banner);
                send(banner, 0, banner.Length);
                _bannerWritten = true;
            }
            send(output, at, output.Length - at);
            _sink.Flush();
        }

        // the response stream refuses an empty write at the end of a buffer
        private void send(byte[] bytes, int offset, int count)
        {
            if (count > 0)
                _sink.Write(bytes, offset, count);
        }

        public override void Close()
        {
            Flush();
            _sink.Close();
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        /// <summary>
        /// Length and Position report only the bytes held since the last flush, not what the
        /// wrapped stream has received.
        /// </summary>
        public override long Length { get { return _buffer.Length; } }
        public override long Position { get { return _buffer.Position; } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
