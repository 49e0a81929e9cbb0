// Stand-in for GooglePlayDownloader (Google Play OBB Downloader Unity plugin): there is no
// expansion (OBB) file here, so both calls answer null and the cache holds every bundle.
public class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}
}
