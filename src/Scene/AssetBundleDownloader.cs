/*
 * Downloads a versioned bundle archive with a hand-written HTTP/1.1 GET over a raw socket, hashes
 * it while saving, and optionally unpacks it. The coroutines DoJob, DoJob_PreDownload and
 * DoJob_Uncompress store the caller's DownloadFileResult in download_result, pass the blocking
 * work to Loom.RunAsync, and poll the downloading or uncompressing flag until it is cleared.
 * DownloadFile and CopyStream report progress through that shared download_result, so a coroutine
 * must set it before they run. Archives sit next to target_path as target_path plus "_z_" plus the
 * version, and the flags, result and read buffer are shared, so one instance drives one job at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.Net;
using TelteLor.UI;

namespace TelteLor.Scene
{
	public partial class AssetBundleDownloader : IDisposable
	{
		/// <summary>
		/// Each DoJob coroutine sets this from its dr argument. DownloadFile and CopyStream write
		/// percent into it, so it must be set before either is called.
		/// </summary>
		private DownloadFileResult download_result = null;
		/// <summary>
		/// Set before a download starts and cleared when the retry loop ends. The coroutines poll
		/// it to know when to continue.
		/// </summary>
		private bool downloading = false;
		/// <summary>
		/// DoJob and DoJob_Uncompress poll this after starting UncompressFile and keep waiting
		/// while it is true.
		/// </summary>
		private bool uncompressing = false;
		/// <summary>
		/// A 102400-byte chunk buffer reused for every body read, so two downloads on one instance
		/// would share it.
		/// </summary>
		private byte[] buffer = new byte[102400];

		// constructor

		public AssetBundleDownloader()
		{
		} // end of default

		// for IDisposable
		public void Dispose()
		{
		}

		/// <summary>
		/// For example, a header that starts "HTTP/1.1 200 OK\r\n..." splits so that items[1] is
		/// "200", which parses to HttpStatusCode.OK.
		/// </summary>
		private static System.Net.HttpStatusCode GetStatusCode(string response)
		{
			string[] items = response.Split(' ');

			if (items.Length > 1)
			{
				// HTTP/1.1 200 OK
				string code = items[1];
				if (false == string.IsNullOrEmpty(code))
				{
					if (code.Length > 2)
					{
						// Only the first three characters are kept. A status line with no reason
						// phrase, where items[1] is "200\r\nContent-Type:", therefore still gives
						// 200.
						code = code.Substring(0, 3);
						int statusCode;
						if (int.TryParse(code, out statusCode))
						{
							return (System.Net.HttpStatusCode)statusCode;
						}
					}
				}
			}

			// Any header that cannot be split or parsed counts as ServiceUnavailable, which
			// DownloadFile treats like any other non-200 code.
			return System.Net.HttpStatusCode.ServiceUnavailable;
		} // end of function

		private static bool IsDiskFull(Exception e) {
			// Keeps the low 16 bits of the exception's HRESULT. Codes 39 and 112 are both reported
			// to the user as a full disk.
			long error_code = System.Runtime.InteropServices.Marshal.GetHRForException (e) & 65535;
			return (error_code == 39 || error_code == 112);
		}

		// download file from internet to local
		// url = full url : http://cdn.example/source/bundle/bundle.bnd
		// target_path = local path : testdld.tmp
		public bool DownloadFile(string url, string target_path, DownloadFileResult dr, out string checksum)
		{
			// checksum stays null on any failure. It is set only after the whole body has been
			// read and hashed.
			checksum = null;
			downloading = true;
			Debug.Log("start download file : " + url + "->" + target_path);
			Uri uri = new Uri(url);

			bool success = false;

			//从服务器请求的Steam
			System.Net.Sockets.NetworkStream networkStream = null;//使用TCP Stream
			System.IO.FileStream saveFileStream = null;
			System.Net.Sockets.Socket socket = null;//socket对象

			int fileLengthByHttpResponeHeader = 0;
			// The body length comes from Content-Length rather than from the server closing the
			// connection.
			string requestHeader = "GET " + uri.PathAndQuery + " HTTP/1.1" + "\r\n"
			   + "Host: " + uri.Host + ":" + uri.Port + "\r\n"
			   + "User-Agent: undefined" + "\r\n"
			   + "Connection: close" + "\r\n"
			   + "\r\n";

			try
			{
				socket = Net.Util.Connect(uri.Host, uri.HostNameType, uri.Port);
				networkStream = new System.Net.Sockets.NetworkStream(socket);

				//发送请求信息
				byte[] requestBuffer = System.Text.Encoding.Default.GetBytes(requestHeader);
				networkStream.Write(requestBuffer, 0, requestBuffer.Length);

				//网络输入流
				System.IO.BinaryReader read = new System.IO.BinaryReader(networkStream, System.Text.Encoding.Default);

				//读取响应头
				string responseString = string.Empty;
				// The header is read one character at a time so the reader never takes body bytes.
				// The loop ends at the blank line, where oneLine is empty.
				do
				{
					// ResponseHeader
					// HTTP/1.1 200 OK (CRLF)
					// Content-Type: application/octet-stream (CRLF)
					// Last-Modified: Sat, 18 Jun 2016 11:24:51 GMT (CRLF)
					// Accept-Ranges: bytes (CRLF)
					// ETag: "09a8a19f257d11:0" (CRLF)
					// Server: Microsoft-IIS/7.5 (CRLF)
					// X-Powered-By: ASP.NET (CRLF)
					// Date: Fri, 18 Nov 2016 10:21:50 GMT (CRLF)
					// Connection: close (CRLF)
					// Content-Length: 411700 (CRLF)
					// <------------------------Max Line------------------------->  (CRLF)
					// <------------------------Max Line------------------------->  (CRLF)
					// ResponseHeader

					string oneLine = string.Empty;
					while (true)
					{
						char responseChar = read.ReadChar();
						if (responseChar == '\r')
							break;
						oneLine += responseChar;
					}
					// Every '\r' is assumed to be followed by '\n', which is read and discarded
					// here.
					read.ReadChar(); // read '\n'
					responseString += oneLine + "\r\n";
					if (oneLine.Length == 0) break;
				} while (true);
				// read header end

				System.Net.HttpStatusCode status = GetStatusCode(responseString);

				if (status == System.Net.HttpStatusCode.OK)
				{
					// get content length
					//匹配正则表达式
					System.Text.RegularExpressions.Regex contentLengthPattern = new System.Text.RegularExpressions.Regex(@"(?<=Content-Length:\s)\d+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					// The lookbehind needs exactly one whitespace character after the colon. With
					// no match, int.Parse of the empty value throws, and the catch below reports a
					// download failure.
					fileLengthByHttpResponeHeader = int.Parse(contentLengthPattern.Match(responseString).Value); // read 411700

					//创建本地文件写入流
					saveFileStream = new System.IO.FileStream(target_path, System.IO.FileMode.Create);
					// At this point success only means a 200 header and a created file. The body
					// loop below can still set it to false.
					success = true;
				}
				else {
					Debug.LogError(status.ToString ());
					dr.result_desc = MultiLangTable.GetString ("CDN_ERROR_DOWNLOAD_FAIL", url);
				}
			}
			catch (Exception e)
			{
				Debug.LogError ("exception : " + e.ToString ());
				success = false;
				if (IsDiskFull(e)) {
					dr.result_desc = MultiLangTable.GetString ("CDN_ERROR_DISK_FULL");
				} else {
					dr.result_desc = MultiLangTable.GetString ("CDN_ERROR_DOWNLOAD_FAIL", url);
				}
			}

			// A failure here happens before the body is read and before any file is opened, so
			// only the socket needs closing.
			if (false == success) {
				if (socket != null)
					socket.Close();
				return false;
			}

			// after read header
			SHA1Managed2 sha1 = new SHA1Managed2 ();
			sha1.Initialize();

			int currentReadedLength = 0;
			// Runs until Content-Length bytes have been counted. A Content-Length of 0 skips the
			// loop and gives the hash of empty input.
			while (currentReadedLength < fileLengthByHttpResponeHeader)
			{
				bool temp_success = false;
				bool wait_data = false;
				try
				{
					if (networkStream.DataAvailable)
					{
						int getReadLength = networkStream.Read(buffer, 0, buffer.Length);//读取网络中的数据流
						currentReadedLength += getReadLength;
						saveFileStream.Write(buffer, 0, getReadLength);
						sha1.HashCore (buffer, 0, getReadLength);
						// For example, 205850 of 411700 bytes gives (205850*100)/411700 = 50. The
						// long product keeps large files from overflowing int.
						download_result.percent = (int)((currentReadedLength*100L)/fileLengthByHttpResponeHeader);
					}
					else if (socket.Poll(0, System.Net.Sockets.SelectMode.SelectRead) && socket.Available == 0) {
						// readable with nothing to read : the server closed the connection early
						throw new System.IO.EndOfStreamException();
					}
					else {
						// There is no data yet and the connection is still open, so the loop waits
						// 50 ms below instead of spinning.
						wait_data = true;
					}
					temp_success = true;
				}
				catch (Exception e)
				{
					temp_success = false;
					if (IsDiskFull(e)) {
						dr.result_desc = MultiLangTable.GetString ("CDN_ERROR_DISK_FULL");
					} else {
						dr.result_desc = MultiLangTable.GetString ("CDN_ERROR_DOWNLOAD_FAIL", url);
					}
				}
				// Any read, write or hash error ends the download at once, and dr.result_desc
				// already holds the message.
				if (false == temp_success) {
					success = false;
					break;
				}
				if (wait_data)
				{
					System.Threading.Thread.Sleep (50);
				}
			} // end of while

			if (success)
			{
				// get checksum
				byte[] hash = sha1.HashFinal();
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					// Each byte becomes two lowercase hex digits. The expected checksum must be
					// lowercase hex to pass the ordinal string.Equals checks in the DoJob methods.
					stringBuilder.Append(hash[i].ToString("x2"));
				}

				checksum = stringBuilder.ToString();
			}


			//真实的保存到硬盘
			saveFileStream.Flush();

			//关闭保存流
			saveFileStream.Close();

			//关闭和服务器的连接
			socket.Close();

			Debug.Log ("download result : " + success + " : " + url + "->" + target_path);

			if (false == success) {
				return false;
			}

			// Reached only on success. On failure, percent keeps its last value and result is left
			// to the caller's retry loop.
			download_result.percent = 100;
			download_result.result = success;
			return success;
		}

		/// <summary>
		/// Returns whether the value from A.j.cq for file_path equals checksum, logging the elapsed
		/// time either way.
		/// </summary>
		public bool TestChecksum(string file_path, string checksum) {
			float start_ts = Time.realtimeSinceStartup;
			string calc_checksum = A.j.cq(file_path);
			float take_time = Time.realtimeSinceStartup - start_ts;
			if (calc_checksum != checksum) {
				Debug.LogError ("checksum fail : " + take_time + " : " + file_path + " : " + calc_checksum + " <> " + checksum);	
				return false;
			}
			Debug.Log ("checksum ok : " + take_time + " : " + file_path + " : " + calc_checksum + " == " + checksum);	
			return true;
		}

		/// <summary>
		/// Downloads into a temporary path and moves the file into place only after the checksum
		/// matches. For example, target_path "b/x" with version 3 downloads to "b/x_d_3" and ends
		/// as "b/x_z_3". An existing "_z_" file with a matching checksum is reused without
		/// downloading.
		/// </summary>
		public IEnumerator DoJob_PreDownload(string url, string checksum, string target_path, int version, DownloadFileResult dr, int try_count)
		{
			download_result = dr;
			download_result.result = false;
			download_result.percent = 0;
			string zip_tmp_path = target_path + "_d_" + version;
			string zip_path = target_path + "_z_" + version;

			if (System.IO.File.Exists (zip_path)) {
				if (TestChecksum (zip_path, checksum)) {
					download_result.result = true;
					yield break;
				}
			}

			downloading = true;

			Loom.RunAsync(() =>
				{
					// Makes at most try_count attempts, and with 0 or fewer nothing is downloaded.
					// A checksum mismatch deletes the temporary file before the next attempt.
					for(int i = 1; i <= try_count; i++)
					{
						download_result.result = false;
						string calc_checksum;
						bool download_ok = DownloadFile(url, zip_tmp_path, this.download_result, out calc_checksum);
						if(download_ok)
						{
							if(string.Equals(calc_checksum, checksum))
							{
								Debug.Log(string.Concat(
									"checksum ok : ", zip_tmp_path, " : ",
									calc_checksum, " == ", checksum));
								this.download_result.result = true;
								break;
							}
							Debug.LogError(string.Concat(
								"checksum fail : ", zip_tmp_path, " : ",
								calc_checksum, " <> ", checksum));
							System.IO.File.Delete(zip_tmp_path);
							this.download_result.result = false;
						}
					}
					downloading = false;
				}
				);

			// Yields every 0.05 s until the download loop clears downloading.
			while (downloading) {
				yield return new WaitForSeconds (0.05f);
			}
			if (false == this.download_result.result) {
				yield break;
			}
			// Cleared before the move so that a failed delete or move leaves result false.
			download_result.result = false;
			// mv
			try {
				// File.Move fails when the destination exists, so any stale archive is removed
				// first.
				if (System.IO.File.Exists (zip_path)) {
					System.IO.File.Delete (zip_path);
				}
				System.IO.File.Move (zip_tmp_path, zip_path);
			} catch (System.Exception e) {
				Debug.LogException (e);
				dr.result = false;
				dr.result_desc = MultiLangTable.GetString ("CDN_ERROR_MOVE_FILE_FAIL", zip_tmp_path);
				yield break;
			}
			this.download_result.result = true;
		}

		/// <summary>
		/// Unpacks the existing "_z_" archive into the directory that contains it. url, checksum
		/// and is_slow_unzip are not read here.
		/// </summary>
		public IEnumerator DoJob_Uncompress(string url, string checksum, string target_path, int version, DownloadFileResult dr, bool is_slow_unzip)
		{
			download_result = dr;
			download_result.result = false;
			download_result.percent = 0;
			string zip_path = target_path + "_z_" + version;
			string folder_path = System.IO.Path.GetDirectoryName (zip_path);

			uncompressing = true;

			Loom.RunAsync(() =>
				{
					download_result.result = UncompressFile(zip_path, folder_path, download_result); 
				}
			);

			while (uncompressing) {
				yield return new WaitForSeconds (0.05f);
			}
		}

		/// <summary>
		/// Reuses a valid predownloaded archive or downloads straight into the final "_z_" path,
		/// then unpacks it into the same directory.
		/// </summary>
		public IEnumerator DoJob(string url, string checksum, string target_path, int version, DownloadFileResult dr, bool is_slow_unzip)
		{
			download_result = dr;
			download_result.result = false;
			download_result.percent = 0;
			string zip_path = target_path + "_z_" + version;
			string folder_path = System.IO.Path.GetDirectoryName (zip_path);
			bool downloaded = false;

			if (System.IO.File.Exists (zip_path)) {
				if (TestChecksum (zip_path, checksum)) {
					downloaded = true;
				}
			}

			if (false == downloaded) {
				downloading = true;

				Loom.RunAsync(() =>
					{
						// i runs from 1 to 4, so there are at most four attempts. A null checksum
						// accepts the first complete download without comparing.
						for(int i = 1; i < 5; i++)
						{
							string calc_checksum;
							bool download_ok = DownloadFile(url, zip_path, this.download_result, out calc_checksum);
							if(download_ok)
							{
								if(checksum != null)
								{
									if(string.Equals(calc_checksum, checksum))
									{
										Debug.Log(string.Concat(
											"checksum ok : ", zip_path, " : ",
											calc_checksum, " == ", checksum));
										this.download_result.result = true;
										break;
									}
									Debug.LogError(string.Concat(
										"checksum fail : ", zip_path, " : ",
										calc_checksum, " <> ", checksum));
									// A mismatched file is removed so the next attempt starts
									// fresh and a bad archive is never unpacked.
									System.IO.File.Delete(zip_path);
									this.download_result.result = false;
								} else {
									this.download_result.result = true;
									break;
								}
							}
						}
						downloading = false;
					}
				);

				while (downloading) {
					yield return new WaitForSeconds (0.1f);
				}
				if (false == this.download_result.result) {
					yield break;
				}
			} else {
				Debug.Log ("use predownload : " + zip_path);
				// No download ran, so progress is set straight to 100.
				download_result.percent = 100;
			}

			// wait 1 frame for 100% display
			yield return new WaitForEndOfFrame();

			// Set before the unpack starts so the wait loop below cannot see a stale false.
			uncompressing = true;

			Loom.RunAsync(() =>
				{
					download_result.result = UncompressFile(zip_path, folder_path, download_result); 
				}
			);

			while (uncompressing) {
				yield return new WaitForSeconds (0.1f);
			}
		}

		/// <summary>
		/// Copies until Read returns 0 and reports total*100/size into download_result.percent, so
		/// size should be the expected total length. The buffer parameter hides the field of the
		/// same name.
		/// </summary>
		public void CopyStream(System.IO.Stream source, System.IO.Stream destination, byte[] buffer, int size)
		{
			if(source == null)
			{
				throw new System.ArgumentNullException("source");
			}
			if(destination == null)
			{
				throw new System.ArgumentNullException("destination");
			}
			if(buffer == null)
			{
				throw new System.ArgumentNullException("buffer");
			}

			// Buffers under 128 bytes are rejected even if they are non-null.
			if(buffer.Length < 128)
			{
				throw new System.ArgumentException("Buffer is too small", "buffer");
			}

			bool copying = true;
			int total = 0;
			while(copying)
			{
				int bytesRead = source.Read(buffer, 0, buffer.Length);
				total += bytesRead;
				download_result.percent = (int)((100L * total) / size);
				if(bytesRead > 0)
				{
					destination.Write(buffer, 0, bytesRead);
				}
				else
				{
					destination.Flush();
					copying = false;
					// The final 100 is set even if the byte count differs from size.
					download_result.percent = 100;
				}
			}
		}
	} // end of class
} // end of namespace
