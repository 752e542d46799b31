/*
 * Wraps an HttpWebRequest so that the request body is gzip-compressed, and wraps an
 * HttpWebResponse so that a gzip or deflate body is decompressed. Both classes forward their
 * properties and calls to the wrapped object held in a private field. The request side compresses
 * while writing, through the stream it hands out. The response side decodes the whole body into
 * memory before returning it.
 */
using System;
using System.Net;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace NorvoRa.RenlaVo
{
	/// <summary>
	/// Compress HTTTP request
	/// </summary>
	public class HttpWebRequestCompressed : WebRequest
	{
		private HttpWebRequest m_wr;
		private GZipOutputStream m_gzos;

		public HttpWebRequestCompressed(WebRequest wr)
		{
			// The cast throws InvalidCastException when the given request is not an
			// HttpWebRequest.
			m_wr = (HttpWebRequest) wr;
			// The header is set at construction so that it is in place before the request stream
			// is opened.
			m_wr.Headers.Add("Content-Encoding", "gzip");
		}
		public override string Method
		{
			get
			{
				return m_wr.Method;
			}
			set
			{
				m_wr.Method = value;
			}
		}

		public override string ContentType
		{
			get
			{
				return m_wr.ContentType;
			}
			set
			{
				m_wr.ContentType = value;
			}
		}
		public override WebHeaderCollection Headers
		{
			get
			{
				return m_wr.Headers;
			}
		}
		public override long ContentLength
		{
			get
			{
				return m_wr.ContentLength;
			}
			set
			{
				 m_wr.ContentLength = value;
			}
		}
		public override Uri RequestUri
		{
			get
			{
				return m_wr.RequestUri;
			}
		}
		public override WebResponse GetResponse()
		{
			return m_wr.GetResponse();
		}
		public bool KeepAlive
		{
			get
			{
				return m_wr.KeepAlive;
			}
			set
			{
				 m_wr.KeepAlive = value;
			}
		}

		public override Stream GetRequestStream()
		{
			// Callers write uncompressed bytes to the returned stream, and the gzip wrapper
			// compresses them into this underlying stream; closing it writes the gzip trailer.
			Stream stream = m_wr.GetRequestStream();
			m_gzos = new GZipOutputStream(stream);
			// Level 9 is the highest compression setting.
			m_gzos.SetLevel(9);
			
			return m_gzos;
		}
	}
	/// <summary>
	/// Handle compressed response
	/// </summary>
	public class HttpWebResponseDecompressed : WebResponse
	{
		private HttpWebResponse m_wr;

		public HttpWebResponseDecompressed(WebResponse wr)
		{
			// The cast throws InvalidCastException when the given response is not an
			// HttpWebResponse.
			m_wr = (HttpWebResponse) wr;
		}
		
		public override string ContentType
		{
			get
			{
				return m_wr.ContentType;
			}
			set
			{
				m_wr.ContentType = value;
			}
		}
		public override WebHeaderCollection Headers
		{
			get
			{
				return m_wr.Headers;
			}
		}
		public override long ContentLength
		{
			get
			{
				return m_wr.ContentLength;
			}
			set
			{
				base.ContentLength = value;
			}
		}

		public override Uri ResponseUri
		{
			get
			{
				return m_wr.ResponseUri;
			}
		}

		private const int BUFFER_SIZE = 2048;
		public override Stream GetResponseStream()
		{
			Stream stream = null;
			Stream responseStream = m_wr.GetResponseStream();
			int bytesCopied = BUFFER_SIZE;
			byte[] buffer = new byte[BUFFER_SIZE];
			
			// Only gzip and deflate are decoded; any other encoding, including none, returns the
			// raw network stream unbuffered.
			switch(m_wr.ContentEncoding)
			{
				case "gzip":
					stream = new GZipInputStream(responseStream);
					break;
				case "deflate":
					stream = new InflaterInputStream(responseStream);
					break;
				default:
					return responseStream;
			}

			try
			{
				// The whole decoded body is copied into memory, so the returned stream is seekable
				// and outlives the decoder that is closed below.
				MemoryStream bufferedStream = new MemoryStream ();

				while ((bytesCopied = stream.Read (buffer, 0, bytesCopied)) > 0)
				{
					bufferedStream.Write (buffer, 0, bytesCopied);
				}

				// Rewinding makes the caller read from the first byte rather than from the end.
				bufferedStream.Seek (0, SeekOrigin.Begin);
				return bufferedStream;
			}
			finally
			{
				// Closing the decoder in finally releases it and the response stream even if
				// decompression throws.
				stream.Close ();
			}

		}

	}

}
