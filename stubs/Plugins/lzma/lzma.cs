// Replacement of the 7-Zip (lzma) plug-in, handing on to SharpCompress: unpacks a .7z archive into a
// folder. 1 means done; a negative number is an error.
using System;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

public static class lzma
{
    public static int doDecompress7zip(string archive, string outDir, bool largeFiles, bool fullPaths, string entry)
    {
        int progress = 0;
        return doDecompress7zip(archive, outDir, ref progress, largeFiles, fullPaths, entry);
    }

    public static int doDecompress7zip(string archive, string outDir, ref int progress, bool largeFiles, bool fullPaths, string entry)
    {
        if (!File.Exists(archive)) return -1;
        try
        {
            using (var sevenZip = SevenZipArchive.OpenArchive(archive))
            {
                foreach (var item in sevenZip.Entries)
                {
                    if (item.IsDirectory || (entry != null && item.Key != entry)) continue;
                    item.WriteToDirectory(outDir, new ExtractionOptions { ExtractFullPath = fullPaths, Overwrite = true });
                    progress++;
                }
            }
            return 1;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e);
            return -2;
        }
    }
}
