/*
 * Mutable holder that AssetBundleCache's download, pre-download and uncompress coroutines pass
 * into AssetBundleDownloader jobs.
 */
using UnityEngine;

namespace TelteLor.Scene
{
    public class DownloadFileResult
    {
        public int percent;
        public string check_n_load_status;
        public int cur_index;
        public int total_count;
        public bool result;
        public string result_desc;
    }
}
