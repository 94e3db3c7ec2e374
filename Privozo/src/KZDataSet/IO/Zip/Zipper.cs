/*
 * Unpacks a zip file into a folder and packs a folder into a zip file, both through the
 * System.IO.Compression archive APIs.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace KZDataSet.IO.Zip;

class Zipper
{
    internal static void Extract(string zipFileName, string folderName)
    {
        if (zipFileName == string.Empty)
        {
            throw new ArgumentException("Invalid zip file name");
        }

        using (var fs = new FileStream(zipFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
        {
           archive.ExtractToDirectory(folderName);
        }

        return;
    }

    internal static void Compose(string zipFileName, string folderName)
    {
        File.Delete(zipFileName);
        // CreateFromDirectory throws if the target file exists, so any old zip is deleted first.
        ZipFile.CreateFromDirectory(folderName, zipFileName);
    }
}
