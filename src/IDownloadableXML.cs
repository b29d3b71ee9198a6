/*
 * XML data set up by name, BundledXML download mode and localization flag, then polled until
 * downloaded and parsed.
 */
using UnityEngine;

public interface IDownloadableXML
{
    void Setup(string name, BundledXML.DownloadMode downloadMode, bool isLocalized);
    bool IsDownloadedAndParsed();
}
