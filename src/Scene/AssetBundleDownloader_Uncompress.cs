/*
 * Extracts a downloaded zip into a target folder. Each file entry is streamed through the class's
 * CopyStream using its shared buffer field, and the outcome is reported both as the return value
 * and through the DownloadFileResult and the uncompressing flag. Any failure, including an entry
 * that would land outside the folder, stops the rest of the archive and leaves files already
 * written in place.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using TelteLor.UI;

namespace TelteLor.Scene
{
	public partial class AssetBundleDownloader
	{
		// zip 파일의 모든 항목을 folder에 풀어준다 (항목 이름 = folder 안의 상대 경로).
		// 진행률은 CopyStream이 download_result.percent로 알려준다.
		// 끝나면 dr.result를 정하고 uncompressing을 내린다.
		public bool UncompressFile(string zip_path, string folder_path, DownloadFileResult dr)
		{
			bool success = false;
			try
			{
				string root = Path.GetFullPath(folder_path);
				// The trailing separator makes the prefix check below exact. With root "/d/data/",
				// the entry "../data2/x" resolves to "/d/data2/x" and is rejected, whereas a bare
				// "/d/data" prefix would have accepted it.
				if (root.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
				{
					root += Path.DirectorySeparatorChar;
				}

				Directory.CreateDirectory(root);

				using (ZipFile zip = new ZipFile(zip_path))
				{
					foreach (ZipEntry entry in zip)
					{
						string out_path = Path.GetFullPath(Path.Combine(root, entry.Name));
						if (out_path.StartsWith(root, StringComparison.Ordinal) == false)
						{
							throw new IOException("invalid zip entry : " + entry.Name);
						}

						if (entry.IsDirectory)
						{
							Directory.CreateDirectory(out_path);
							continue;
						}

						if (entry.IsFile == false)
						{
							continue;
						}

						// An archive may list a file without a directory entry for its folder, so
						// the parent folder is created before the file is opened.
						Directory.CreateDirectory(Path.GetDirectoryName(out_path));

						using (Stream input = zip.GetInputStream(entry))
						using (FileStream output = new FileStream(out_path, FileMode.Create, FileAccess.Write))
						{
							// Math.Max keeps the size passed to CopyStream at least 1 when an
							// entry reports a size of zero or less.
							CopyStream(input, output, buffer, (int)Math.Max(1, entry.Size));
						}
					}
				}

				success = true;
				Debug.Log("uncompress ok : " + zip_path + "->" + folder_path);
			}
			catch (Exception e)
			{
				Debug.LogError("uncompress fail : " + zip_path + " : " + e.ToString());
				// dr.result stays false on every path through this catch; only the message differs
				// between a full disk and any other error.
				if (IsDiskFull(e))
				{
					dr.result_desc = MultiLangTable.GetString("CDN_ERROR_DISK_FULL");
				}
				else
				{
					dr.result_desc = MultiLangTable.GetString("CDN_ERROR_UNCOMPRESS_FAIL", zip_path);
				}
			}
			finally
			{
				// 기다리는 코루틴이 uncompressing을 보고 바로 결과를 읽으므로 결과를 먼저 적는다.
				dr.result = success;
				uncompressing = false;
			}

			return success;
		}
	}
}
